using ParLib.Items;

namespace ParLib.Compare.IxbezaResults
{
    /// <summary>
    /// Base for the Ixbeza results; the four argument constructor stores the units after both
    /// sides are set, then computes the flags again with them.
    /// </summary>
    public abstract class IxbezaDiffResult : CompareParameters
    {
        public IxbezaDiffResult(ParItem left, ParItem right) : base(left, right)
        {
        }

        public IxbezaDiffResult(ParItem left, ParItem right, UnitSelection leftUnits, UnitSelection rightUnits)
            : this(left, right)
        {
            Initialize(leftUnits, rightUnits);
            OnChanged(Left, Right);
        }
    }
}
