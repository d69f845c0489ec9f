/*
 * Holds a left and right item and flags their differences. Every assignment to Left or Right calls
 * OnChanged, which first calls the virtual Reset and then recomputes the flags, so subclasses
 * extend both.
 */
using ParLib.Items;

namespace ParLib.Compare
{
    public abstract class CompareParameters
    {
        private ParItem _Left;
        private ParItem _Right;

        public bool HasDifferences { get; set; }
        public bool AreItemTypesDifferent { get; set; }

        public ParItem Left
        {
            get { return _Left; }
            set
            {
                _Left = value;
                OnChanged(Left, Right);
            }
        }
        public ParItem Right
        {
            get { return _Right; }
            set
            {
                _Right = value;
                OnChanged(Left, Right);
            }
        }

        /// <summary>
        /// Setting Left first runs OnChanged while Right is still null, which flags a one-sided
        /// difference. Assigning Right then recomputes with both sides. Subclass overrides already
        /// run here, before their own constructor bodies.
        /// </summary>
        protected CompareParameters(ParItem left, ParItem right)
        {
            this.Left = left;
            this.Right = right;
        }

        public virtual void Reset()
        {
            HasDifferences = false;
            AreItemTypesDifferent = false;
        }

        public virtual void Initialize(UnitSelection leftUnits, UnitSelection rightUnits)
        {
        }

        protected virtual void OnChanged(ParItem left, ParItem right)
        {
            Reset();
            if((left == null && right != null) || (left != null && right == null))
            {
                HasDifferences = true;
                AreItemTypesDifferent = true;
            }
        }
    }
}
