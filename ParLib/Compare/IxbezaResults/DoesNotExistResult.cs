/*
 * Marks a compared pair as differing when either side is missing. The two side flags are only
 * turned on in OnChanged and only turned off in Reset, so they build up over repeated changes
 * until a reset.
 */
using ParLib.Items;

namespace ParLib.Compare.IxbezaResults
{
    /// <summary>
    /// Flags which side is missing; either side null sets both difference flags.
    /// </summary>
    public class DoesNotExistResult : IxbezaDiffResult
    {
        public bool IsLeftNull { get; set; }
        public bool IsRightNull { get; set; }

        public DoesNotExistResult(ParItem left, ParItem right) : base(left, right)
        {
        }

        public override void Reset()
        {
            base.Reset();
            IsLeftNull = false;
            IsRightNull = false;
        }

        protected override void OnChanged(ParItem leftItem, ParItem rightItem)
        {
            base.OnChanged(leftItem, rightItem);
            if(leftItem == null)
            {
                IsLeftNull = true;
            }
            if(rightItem == null)
            {
                IsRightNull = true;
            }
            // Tests the stored flags, not the arguments, so a side seen missing earlier still
            // counts after it is filled in.
            if(IsLeftNull || IsRightNull)
            {
                HasDifferences = true;
                AreItemTypesDifferent = true;
            }
        }
    }
}
