using ParLib.Items; 
using System;
using System.Collections.Generic; 

namespace ParLib.Compare.Results
{
    /// <summary>
    ///     Provides the ability to return differences in  List Type parameters
    /// </summary>
    public class ListResult : DiffResult
    {
        /// <summary>
        ///     Determines if Position NAME strings are included in the comparison
        /// </summary>
        private bool _CheckStrings;

        /// <summary>
        ///     Determines if the parameters Names are different
        /// </summary>
        public bool IsNameDifferent { get; set; }

        /// <summary>
        ///     Determines if the parameters Values are different
        /// </summary>
        public bool IsValueDifferent { get; set; }

        /// <summary>
        ///     Determines if the parameters Position Lists are different
        /// </summary>
        public bool ArePositionsDifferent { get; set; }

        /// <summary>
        ///     Determines if the parameters Position Strings are compared
        /// </summary>
        public bool CheckStrings
        {
            get
            {
                return _CheckStrings;
            }

            set
            {
                _CheckStrings = value;
                // Every change of the flag reruns the comparison at once, so the position flags
                // always match the current mode without a separate call.
                OnChanged(Left, Right);
            }
        }

        /// <summary>
        ///     Parameter constructor.
        /// </summary>
        /// <param name="left">The left parameter to be compared </param>
        /// <param name="right">The right parameter to be compared </param>
        /// <param name="CheckStrings">
        ///     The flag to compare
        ///     the position name strings(true) or not(false)
        /// </param>
        public ListResult(ListParItem left, ListParItem right, bool CheckStrings = false) : base(left, right)
        {
            // Assigning through the property, not the field, runs the first comparison during
            // construction, after the base constructor has stored Left and Right.
            this.CheckStrings = CheckStrings;
        }

        /// <summary>
        ///     Resets the flags in this class.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            IsNameDifferent = false;
            IsValueDifferent = false;
            ArePositionsDifferent = false;
        }

        /// <summary>
        ///     Determines if parameters are different.
        /// </summary>
        /// <param name="leftItem">The left item to be compared </param>
        /// <param name="rightItem">The right item to be compared </param>
        protected override void OnChanged(ParItem leftItem, ParItem rightItem)
        {
            base.OnChanged(leftItem, rightItem);
            ListParItem left = leftItem as ListParItem;
            ListParItem right = rightItem as ListParItem;
            // A null or a parameter of another type on either side counts as a difference, and the
            // name, value and position checks are skipped.
            if (left == null || right == null)
            {
                HasDifferences = true;
                AreItemTypesDifferent = true;
                return;
            }

            IsNameDifferent = false;
            // If either name is null the names count as equal, so a missing name never flags a
            // difference on its own.
            if (left.Name != null && right.Name != null)
            {
                // Names match after trimming and ignoring case, so " Speed" and "SPEED" are equal.
                IsNameDifferent = !left.Name.Trim().Equals(right.Name.Trim(), StringComparison.OrdinalIgnoreCase);
            }

            IsValueDifferent = !(left.Value == right.Value);
            if (IsValueDifferent || IsNameDifferent)
            {
                HasDifferences = true;
            }

            // Handle the comparing the list
            if (CheckStrings == false)
            {
                // Without the flag, positions are matched by numeric value; with it, by name.
                this.ComparePositions(left.Positions, right.Positions);
            }
            else
            {
                this.ComparePositionStrings(left.Positions, right.Positions);
            }
        }

        /// <summary>
        ///     Compares string elements of position list
        /// </summary>
        /// <param name="leftItems">List of left positions </param>
        /// <param name="rightItems">List of right positions </param>
        private void ComparePositionStrings(List<ListParItem.Position> leftItems, List<ListParItem.Position> rightItems)
        {
            // A count mismatch marks the positions different, as a missing name further down does.
            if (leftItems.Count != rightItems.Count)
            {
                ArePositionsDifferent = true;
                HasDifferences = true;
                return;
            }

            // Copy the list to a LinkedList so we can remove the items as we go
            var compList = new LinkedList<ListParItem.Position>(rightItems);
            ArePositionsDifferent = false;
            foreach (var pos in leftItems)
            {
                var foundIt = false;
                for (var current = compList.First; current != null; current = current.Next)
                {
                    // Names are compared exactly here, with case and spaces significant, unlike
                    // the parameter name above.
                    if (current.Value.Name == pos.Name)
                    {
                        foundIt = true;
                        compList.Remove(current);
                        break;
                    }
                }

                if (!foundIt)
                {
                    ArePositionsDifferent = true;
                    HasDifferences = true;
                    return;
                }
            }
        }

        /// <summary>
        ///     Compares numeric elements of position list
        /// </summary>
        /// <param name="leftItems">List of left positions </param>
        /// <param name="rightItems">List of right positions </param>
        private void ComparePositions(List<ListParItem.Position> leftItems, List<ListParItem.Position> rightItems)
        {
            // Same order-free matching as the string version, so {1, 2, 3} equals {3, 1, 2}.
            if (leftItems.Count != rightItems.Count)
            {
                ArePositionsDifferent = true;
                HasDifferences = true;
                return;
            }

            // Copy the list to a LinkedList so we can remove the items as we go
            var compList = new LinkedList<ListParItem.Position>(rightItems);
            ArePositionsDifferent = false;
            foreach (var pos in leftItems)
            {
                var foundIt = false;
                for (var current = compList.First; current != null; current = current.Next)
                {
                    // Each matched right value is removed, so left {5, 5} against right {5, 7} is
                    // reported as different.
                    if (current.Value.Value == pos.Value)
                    {
                        foundIt = true;
                        compList.Remove(current);
                        break;
                    }
                }

                if (!foundIt)
                {
                    ArePositionsDifferent = true;
                    HasDifferences = true;
                    return;
                }
            }
        }
    }
}
