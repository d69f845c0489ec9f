using ParLib.Items;

namespace ParLib.Compare.IxbezaResults
{
    /// <summary>
    /// Base for the Ixbeza results; the four argument constructor stores the units after both
    /// sides are set, then computes the flags again with them.
    /// </summary>
    public abstract class YDiffResult : CompareParameters
    {
        public YDiffResult(ParItem left, ParItem right) : base(left, right)
        {
        }

        public YDiffResult(ParItem left, ParItem right, UnitSelection leftUnits, UnitSelection rightUnits)
            : this(left, right)
        {
            Initialize(leftUnits, rightUnits);
            OnChanged(Left, Right);
        }
    }
}
