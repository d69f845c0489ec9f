/*
 * Compares two M1000 list items by trimmed name, value, default value and position values, and
 * recomputes every flag whenever a side is assigned.
 */
using System;
using ParLib.Items;

namespace ParLib.Compare.IxbezaResults
{
    public class ListResult : IxbezaDiffResult
    {
        public bool IsNameDifferent { get; set; }
        public bool IsValueDifferent { get; set; }

        public bool ArePositionsDifferent { get; set; }

        public bool IsDefaultValueDifferent { get; set; }

        public ListResult(M1000ListParItem left, M1000ListParItem right) : base(left, right)
        {
        }

        public override void Reset()
        {
            base.Reset();
            IsNameDifferent = false;
            IsValueDifferent = false;
            IsDefaultValueDifferent = false;
            ArePositionsDifferent = false;
        }

        protected override void OnChanged(ParItem leftItem, ParItem rightItem)
        {
            // The base call runs Reset, which clears every flag here before the checks below set
            // them again.
            base.OnChanged(leftItem, rightItem);
            M1000ListParItem left = leftItem as M1000ListParItem;
            M1000ListParItem right = rightItem as M1000ListParItem;
            // A side that is null or is not an M1000 list item counts as a type difference and
            // skips all field checks.
            if (left == null || right == null)
            {
                HasDifferences = true;
                AreItemTypesDifferent = true;
                return;
            }
            IsNameDifferent = false;
            // Names match ignoring case and outer spaces, so " Speed" equals "speed". A null name
            // on either side leaves the flag false.
            if (left.Name != null && right.Name != null)
            {
                IsNameDifferent = !left.Name.Trim().Equals(right.Name.Trim(), StringComparison.OrdinalIgnoreCase);
            }
            IsValueDifferent = !(left.Value == right.Value);

            IsDefaultValueDifferent = !(left.DefaultValue == right.DefaultValue);

            if (IsValueDifferent || IsNameDifferent || IsDefaultValueDifferent)
            {
                HasDifferences = true;
            }

            ArePositionsDifferent = false;
            // Each left position value must appear somewhere on the right. Extra right positions
            // leave the flag false, and this flag does not set HasDifferences.
            foreach (ListParItem.Position leftPosition in left.Positions)
            {
                bool found = false;
                foreach(ListParItem.Position rightPosition in right.Positions)
                {
                    if(rightPosition.Value == leftPosition.Value)
                    {
                        found = true;
                    }
                }

                if(!found)
                {
                    ArePositionsDifferent = true;
                    break;
                }
            }
        }
    }
}
