using ParLib.Items;
using System;

namespace ParLib.Compare.Results
{
    /// <summary>
    ///     Provides the ability to determine if Numeric Type parameters are different
    /// </summary>
    public class NumericResult : DiffResult
    {
        /// <summary>
        ///     Determines if the parameters Names are different
        /// </summary>
        public bool IsNameDifferent { get; set; }

        /// <summary>
        ///     Determines if the parameters Values are different
        /// </summary>
        public bool IsValueDifferent { get; set; }

        /// <summary>
        ///     Determines if the parameters Units are different
        /// </summary>
        public bool IsUnitStringDifferent { get; set; }

        /// <summary>
        ///     Determines if the parameters Minimum Values are different
        /// </summary>
        public bool IsMinimumDifferent { get; set; }

        /// <summary>
        ///     Determines if the parameters Maximum Values are different
        /// </summary>
        public bool IsMaximumDifferent { get; set; }

        /// <summary>
        ///     Determines the Unit type of the left parameter
        /// </summary>
        public UnitSelection LeftUnits { get; set; }

        /// <summary>
        ///     Determines the Unit type of the right parameter
        /// </summary>
        public UnitSelection RightUnits { get; set; }

        /// <summary>
        ///     Parameter constructor.
        /// </summary>
        /// <param name="left">The left parameter to be compared </param>
        /// <param name="right">The right parameter to be compared </param>
        public NumericResult(NumericParItem left, NumericParItem right) : this(left, right, UnitSelection.Metric, UnitSelection.Metric)
        {
        }

        /// <summary>
        ///     Parameter constructor.
        /// </summary>
        /// <param name="left">The left parameter to be compared </param>
        /// <param name="right">The right parameter to be compared </param>
        /// <param name="leftUnits">The left parameters units</param>
        /// <param name="rightUnits">The right parameters units</param>
        public NumericResult(NumericParItem left, NumericParItem right, UnitSelection leftUnits, UnitSelection rightUnits) : base(left, right, leftUnits, rightUnits)
        {
        }

        /// <summary>
        ///     Initializes internal variables
        /// </summary>
        /// <param name="leftUnits">The left parameters units</param>
        /// <param name="rightUnits">The right parameters units</param>
        public override void Initialize(UnitSelection leftUnits, UnitSelection rightUnits)
        {
            // Only the unit choices are stored; no comparison is run here, and OnChanged reads
            // these two values.
            LeftUnits = leftUnits;
            RightUnits = rightUnits;
        }

        /// <summary>
        ///     Resets the flags in this class.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            IsNameDifferent = false;
            IsValueDifferent = false;
            IsUnitStringDifferent = false;
            IsMinimumDifferent = false;
            IsMaximumDifferent = false;
        }

        /// <summary>
        ///     Determines if parameters are different.
        /// </summary>
        /// <param name="leftItem">The left item to be compared </param>
        /// <param name="rightItem">The right item to be compared </param>
        protected override void OnChanged(ParItem leftItem, ParItem rightItem)
        {
            base.OnChanged(leftItem, rightItem);
            NumericParItem left = leftItem as NumericParItem;
            NumericParItem right = rightItem as NumericParItem;
            // A null or a parameter of another type on either side is reported as a type
            // difference, and the remaining checks are skipped.
            if (left == null || right == null)
            {
                HasDifferences = true;
                AreItemTypesDifferent = true;
                return;
            }

            IsNameDifferent = false;
            if (left.Name != null && right.Name != null)
            {
                // Names match after trimming and ignoring case.
                IsNameDifferent = !left.Name.Trim().Equals(right.Name.Trim(), StringComparison.OrdinalIgnoreCase);
            }

            // Each value is converted with its own item's format for its side's units
            double convertedLeftValue = left.Convert(left.Value, LeftUnits);
            double convertedRightValue = right.Convert(right.Value, RightUnits);
            // The limit for each side is taken from the metric or English range that matches that
            // side's units, then converted with the side's own parameter.
            double leftMin = left.Convert(LeftUnits == UnitSelection.Metric ? left.MetricMin : left.EnglishMin, LeftUnits);
            double rightMin = right.Convert(RightUnits == UnitSelection.Metric ? right.MetricMin : right.EnglishMin, RightUnits);
            double leftMax = left.Convert(LeftUnits == UnitSelection.Metric ? left.MetricMax : left.EnglishMax, LeftUnits);
            double rightMax = right.Convert(RightUnits == UnitSelection.Metric ? right.MetricMax : right.EnglishMax, RightUnits);
            // The formats are chosen but never compared, so a format change alone is not reported.
            var leftFormat = (LeftUnits == UnitSelection.Metric ? left.MetricFormat : left.EnglishFormat);
            var rightFormat = (RightUnits == UnitSelection.Metric ? right.MetricFormat : right.EnglishFormat);
                       
            // Exact floating-point equality is used, so values that differ only by rounding after
            // conversion are still reported as different.
            IsValueDifferent = !(convertedLeftValue == convertedRightValue);
            IsMinimumDifferent = !(leftMin == rightMin);
            IsMaximumDifferent = !(leftMax == rightMax);
            // Differing unit choices always count as a difference, even when the converted values
            // match.
            IsUnitStringDifferent = !(LeftUnits == RightUnits);

            if (IsValueDifferent || IsNameDifferent || IsMaximumDifferent || IsMinimumDifferent || IsUnitStringDifferent)
            {
                HasDifferences = true;
            }
        }
    }
}
