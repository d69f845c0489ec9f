using ParLib.Items;
using System;

namespace ParLib.Compare.Results
{
    /// <summary>
    ///     Provides the ability to determine if Logic Function parameters are different
    /// </summary>
    public class LogicFuncResult : DiffResult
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
        ///     Parameter constructor.
        /// </summary>
        /// <param name="left">The left parameter to be compared </param>
        /// <param name="right">The right parameter to be compared </param>
        public LogicFuncResult(LogicFuncParItem left, LogicFuncParItem right) : base(left, right)
        {
        }

        /// <summary>
        ///     Resets the flags in this class.
        /// </summary>
        public override void Reset()
        {
            // Clears only this type's flags; the base class clears its own.
            base.Reset();
            IsNameDifferent = false;
            IsValueDifferent = false;
        }

        /// <summary>
        ///     Determines if parameters are different.
        /// </summary>
        /// <param name="leftItem">The left item to be compared </param>
        /// <param name="rightItem">The right item to be compared </param>
        protected override void OnChanged(ParItem leftItem, ParItem rightItem)
        {
            base.OnChanged(leftItem, rightItem);
            LogicFuncParItem left = leftItem as LogicFuncParItem;
            LogicFuncParItem right = rightItem as LogicFuncParItem;
            // A null or a parameter of another type on either side is reported as a type
            // difference, and the remaining checks are skipped.
            if (left == null || right == null)
            {
                HasDifferences = true;
                AreItemTypesDifferent = true;
                return;
            }

            IsNameDifferent = false;
            // A null name on either side leaves the names counted as equal.
            if (left.Name != null && right.Name != null)
            {
                // Trimmed but case-sensitive, unlike the list and numeric results, so "Run" and
                // "RUN" differ here.
                IsNameDifferent = !left.Name.Trim().Equals(right.Name.Trim());
            }

            IsValueDifferent = !(left.Value == right.Value);

            if (IsValueDifferent || IsNameDifferent)
            {
                HasDifferences = true;
            }
        }
    }
}
