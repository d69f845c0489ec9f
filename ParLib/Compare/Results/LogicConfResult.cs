using ParLib.Items;
using System;

namespace ParLib.Compare.Results
{
    /// <summary>
    ///     Provides the ability to determine if Logic Config parameters are different
    /// </summary>
    public class LogicConfResult : DiffResult
    {
        /// <summary>
        ///     The left Logic Function selected
        /// </summary>
        public LogicFuncParItem _LeftSelectedItem;

        /// <summary>
        ///     The right Logic Function selected
        /// </summary>
        public LogicFuncParItem _RightSelectedItem;

        /// <summary>
        ///     Determines if the parameters Names are different
        /// </summary>
        public bool IsNameDifferent { get; set; }

        /// <summary>
        ///     Determines if the parameters Values are different
        /// </summary>
        public bool IsValueDifferent { get; set; }

        /// <summary>
        ///     Determines if the parameters selected Logic Function items are different
        /// </summary>
        public bool IsSelectedItemDifferent { get; set; }

        /// <summary>
        ///     Determines The left Logic Function selected
        /// </summary>
        public LogicFuncParItem LeftSelectedItem
        {
            get
            {
                return _LeftSelectedItem;
            }

            set
            {
                _LeftSelectedItem = value;
                // Every flag is computed again, so a difference seen with the old selection does
                // not stay.
                OnChanged(Left, Right);
            }
        }

        /// <summary>
        ///     Determines The right Logic Function selected
        /// </summary>
        public LogicFuncParItem RightSelectedItem
        {
            get
            {
                return _RightSelectedItem;
            }

            set
            {
                _RightSelectedItem = value;
                OnChanged(Left, Right);
            }
        }

        /// <summary>
        ///     Parameter constructor.
        /// </summary>
        /// <param name="left">The left parameter to be compared </param>
        /// <param name="right">The right parameter to be compared </param>
        public LogicConfResult(LogicConfParItem left, LogicConfParItem right) : base(left, right)
        {
        }

        /// <summary>
        ///     Resets the flags in this class.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            IsNameDifferent = false;
            IsValueDifferent = false;
            IsSelectedItemDifferent = false;
        }

        /// <summary>
        ///     Checks if the left and right Logic Function items are the same
        /// </summary>
        public void CheckSelectedItem()
        {
            // While either side is null, IsSelectedItemDifferent stays as Reset left it.
            if (LeftSelectedItem != null && RightSelectedItem != null)
            {
                // Selections are matched by name without regard to case; a selected item with a
                // null name throws here.
                IsSelectedItemDifferent = !LeftSelectedItem.Name.Equals(RightSelectedItem.Name, StringComparison.OrdinalIgnoreCase);
                if (IsSelectedItemDifferent)
                {
                    HasDifferences = true;
                }
            }
        }

        /// <summary>
        ///     Determines if parameters are different.
        /// </summary>
        /// <param name="leftItem">The left item to be compared </param>
        /// <param name="rightItem">The right item to be compared </param>
        protected override void OnChanged(ParItem leftItem, ParItem rightItem)
        {
            // HasDifferences is cleared after the base call, so only the checks below decide the
            // outcome for this pair.
            base.OnChanged(leftItem, rightItem);
            LogicConfParItem left  = leftItem as LogicConfParItem;
            LogicConfParItem right = rightItem as LogicConfParItem;

            // Initial assumed condition
            HasDifferences = false;
        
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
                // Trimmed but case-sensitive.
                IsNameDifferent = !left.Name.Trim().Equals(right.Name.Trim());
            }

            IsValueDifferent = !(left.Value == right.Value);

            // The selection is checked again because new items may arrive while the selected
            // functions stay as they were.
            CheckSelectedItem();

            if (IsValueDifferent || IsNameDifferent || IsSelectedItemDifferent)
            {
                HasDifferences = true;
            }
        }
    }
}
