/*
 * Holds six integer counters, named for comparison outcomes; each is settable, starts at zero and
 * is never updated inside the class.
 */
using ParLib.Compare.Results;

namespace ParLib.Workers
{
    public class CompareInfo
    {
        public int CountExceedMinimum { get; set; }
        public int CountExceedMaximum { get; set; }
        public int CountOutOfOrder { get; set; }
        public int CountListMissing { get; set; }
        public int CountDoesNotExistInRemote { get; set; }
        public int CountLogicFuncsMissing { get; set; }

    }
}
