/*
 * Compares two M1000 numeric parameters and records which of name, value, minimum, maximum,
 * default and unit choice differ, setting HasDifferences when any of them does. The four-argument
 * base constructor calls Initialize to store the unit choices and then OnChanged, which reads
 * them, so the units are in place before the comparison that depends on them. Reset clears the
 * base flags first, then every flag this class adds.
 */
using System;
using ParLib.Items;

namespace ParLib.Compare.IxbezaResults
{
    /// <summary>
    /// Compares M1000 numeric items, taking units into account.
    /// </summary>
    public class NumericResult : IxbezaDiffResult
    {
        public bool IsNameDifferent { get; set; }
        public bool IsValueDifferent { get; set; }
        public bool IsUnitStringDifferent { get; set; }
        public bool IsMinimumDifferent { get; set; }
        public bool IsMaximumDifferent { get; set; }
        public bool IsDefaultDifferent { get; set; }
        public UnitSelection LeftUnits { get; set; }
        public UnitSelection RightUnits { get; set; }

        /// <summary>
        /// Both sides default to UnitSelection.NONE, so the unit choices match and only the item
        /// fields decide the result.
        /// </summary>
        public NumericResult(M1000NumericParItem left, M1000NumericParItem right)
            : this(left, right, UnitSelection.NONE, UnitSelection.NONE)
        {
        }

        public NumericResult(M1000NumericParItem left, M1000NumericParItem right, UnitSelection leftUnits, UnitSelection rightUnits)
            : base(left, right, leftUnits, rightUnits)
        {
        }

        /// <summary>
        /// Called by the base constructor after both sides are set; the base then runs OnChanged
        /// again with these units.
        /// </summary>
        public override void Initialize(UnitSelection leftUnits, UnitSelection rightUnits)
        {
            LeftUnits = leftUnits;
            RightUnits = rightUnits;
        }

        public override void Reset()
        {
            base.Reset();
            IsNameDifferent = false;
            IsValueDifferent = false;
            IsUnitStringDifferent = false;
            IsMinimumDifferent = false;
            IsMaximumDifferent = false;
            IsDefaultDifferent = false;
        }

        // What to do when left or right change
        protected override void OnChanged(ParItem leftItem, ParItem rightItem)
        {
            base.OnChanged(leftItem, rightItem);
            M1000NumericParItem left = leftItem as M1000NumericParItem;
            M1000NumericParItem right = rightItem as M1000NumericParItem;
            // A null or a non-M1000 numeric item on either side counts as a type difference, and
            // none of the field flags below are computed.
            if (left == null || right == null)
            {
                HasDifferences = true;
                AreItemTypesDifferent = true;
                return;
            }
            IsNameDifferent = false;
            if (left.Name != null && right.Name != null)
            {
                IsNameDifferent = !left.Name.Trim().Equals(right.Name.Trim(), StringComparison.OrdinalIgnoreCase);
            }
            IsUnitStringDifferent = !(LeftUnits == RightUnits);
            // Differing unit choices flag value, minimum and maximum without reading the items, so
            // Metric against NONE reports three differences even when the numbers are equal.
            if (IsUnitStringDifferent)
            {
                IsMinimumDifferent = true;
                IsValueDifferent = true;
                IsMaximumDifferent = true;
                HasDifferences = true;
                return;
            }

            // Raw stored values are compared exactly, with no unit conversion applied to either
            // side.
            IsValueDifferent = !(left.Value == right.Value);
            // Limits compare in metric form, so items shown in different unit systems still
            // compare fairly.
            IsMinimumDifferent = !(left.MetricMin == right.MetricMin);
            IsMaximumDifferent = !(left.MetricMax == right.MetricMax);
            IsDefaultDifferent = !(left.DefaultValue == right.DefaultValue);

            // Any single flag is enough to mark the pair as different.
            if (IsValueDifferent || IsNameDifferent || IsMaximumDifferent || IsMinimumDifferent || IsUnitStringDifferent || IsDefaultDifferent)
            {
                HasDifferences = true;
            }
        }
    }
}
