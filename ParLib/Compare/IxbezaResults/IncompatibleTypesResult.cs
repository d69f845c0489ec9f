/*
 * Marks a compared pair as differing only when both sides exist and their exact runtime types
 * differ. A null on either side leaves the flags as the base set them.
 */
using System;
using ParLib.Items;

namespace ParLib.Compare.IxbezaResults
{
    /// <summary>
    /// Flags a difference when both sides exist but are of different runtime types.
    /// </summary>
    public class IncompatibleTypesResult : IxbezaDiffResult
    {
        public bool areValuesDifferent { get; set; }
        private LogicFuncParItem _SelectedItem;

        public LogicFuncParItem SelectedItem
        {
            get
            {
                return _SelectedItem;
            }
            set
            {
                _SelectedItem = value;
            }
        }

        public IncompatibleTypesResult(ParItem left, ParItem right) : base(left, right)
        {
        }

        protected override void OnChanged(ParItem leftItem, ParItem rightItem)
        {
            base.OnChanged(leftItem, rightItem);
            // Equals on the Type objects compares exact types, so a subclass paired with its base
            // class is flagged. This override only sets flags and never clears them.
            if (leftItem != null && rightItem != null && !leftItem.GetType().Equals(rightItem.GetType()))
            {
                HasDifferences = true;
                AreItemTypesDifferent = true;
            }
        }
    }
}
