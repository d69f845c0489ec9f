using ParLib.Items;

namespace ParLib.Compare.Results
{
    /// <summary>
    /// Base for the other results; units are stored through Initialize after both sides are set,
    /// then the flags are computed again with them.
    /// </summary>
    public abstract class DiffResult : CompareParameters
    {
        protected DiffResult(ParItem left, ParItem right) : base(left, right)
        {
        }

        protected DiffResult(ParItem left, ParItem right, UnitSelection leftUnits, UnitSelection rightUnits)
            : base(left, right)
        {
            this.Initialize(leftUnits, rightUnits);
            OnChanged(Left, Right);
        }
    }
}
