/*
 * Checks CompareWorker on pairs of files opened from the same test data, where only the right side
 * is altered: a value stored in another display format, a unit switch, changed list positions, a
 * logic input selection, and drives whose logic inputs differ. Each test runs the worker through
 * FileJobsTests.RunCompare, which gathers the result objects posted as progress, and then filters
 * them by result type. Most files get WithNoFunction first, and the alias map is loaded before two
 * different drive kinds are compared.
 */
using ParLib;
using ParLib.Compare.Results;
using ParLib.Drives;
using ParLib.Items;
using ParLib.Workers;
using Xunit;
using static ParLib.Tests.FileJobsTests;

namespace ParLib.Tests
{
    public class CompareTests
    {
        /// <summary>
        /// Single throws unless exactly one NumericResult is posted, so this helper only fits data
        /// holding one numeric item, such as hpv600_min.parx.
        /// </summary>
        private static NumericResult CompareNumeric(ParxFile left, ParxFile right)
        {
            return RunCompare(new CompareWorker(WithNoFunction(left), WithNoFunction(right))).OfType<NumericResult>().Single();
        }

        [Fact]
        public void EachValueIsReadWithItsOwnFormat()
        {
            ParxFile left = OpenParx(Data("hpv600_min.parx"));
            ParxFile right = OpenParx(Data("hpv600_min.parx"));
            // Only the right item gets a different EnglishFormat, so the two equal readings show
            // that each side's raw Value is read through its own format before the values are
            // compared.
            var item = right.Items.OfType<NumericParItem>().Single();
            item.EnglishFormat = new byte[] { 4, 4, 4, 4, (byte)'.', 6, (byte)' ', (byte)'f', (byte)'p', (byte)'m', 0, 0, 0, 0 };
            item.Value = 3500; // 350.0 fpm, as the left's 350 fpm

            Assert.False(CompareNumeric(left, right).IsValueDifferent);
        }

        [Fact]
        public void DifferentUnitsAreSeen()
        {
            ParxFile left = OpenParx(Data("hpv600_min.parx"));
            ParxFile right = OpenParx(Data("hpv600_min.parx"));
            // The unit string must follow the list choice, so that a unit change alone counts as a
            // difference.
            right.Items.OfType<ListParItem>().Single().Value = 1; // METRIC

            var result = CompareNumeric(left, right);

            Assert.True(result.IsUnitStringDifferent);
            Assert.True(result.HasDifferences);
        }

        [Fact]
        public void M1000UnitsThatDifferAreSeen()
        {
            ParxFile left = OpenParx(Data("m1000_min.parx"));
            ParxFile right = OpenParx(Data("m1000_min.parx"));
            right.Items.Single(p => p.Name == "Display Units").Value = 0; // Hz

            // M1000 files yield the IxbezaResults kind of NumericResult, not the Compare.Results
            // kind used by the other tests.
            var results = RunCompare(new CompareWorker(left, right)).OfType<ParLib.Compare.IxbezaResults.NumericResult>();

            Assert.All(results, numeric => Assert.True(numeric.IsUnitStringDifferent && numeric.HasDifferences));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ListPositionsThatDifferAreADifference(bool fewer)
        {
            ParxFile left = OpenParx(Data("hpv600_min.parx"));
            ParxFile right = OpenParx(Data("hpv600_min.parx"));
            // Positions belongs to the right item only, so removing entry 1 or changing its value
            // leaves the left file as it was.
            var positions = right.Items.OfType<ListParItem>().Single().Positions;
            if (fewer)
                positions.RemoveAt(1);
            else
                positions[1].Value = 7;

            var results = RunCompare(new CompareWorker(WithNoFunction(left), WithNoFunction(right))).OfType<ListResult>();

            Assert.All(results, list => Assert.True(list.ArePositionsDifferent && list.HasDifferences));
        }

        [Fact]
        public void LogicConfigSelectionDifferenceMakesTheFilesDiffer()
        {
            ParxFile left = WithNoFunction(OpenLegacy(Data("quattro_min.par")));
            ParxFile right = WithNoFunction(OpenLegacy(Data("quattro_min.par")));
            right.Items.OfType<LogicConfParItem>().Single().Value = 0; // NO FUNCTION

            // Only the worker's overall AreDifferences flag is checked, and it is read after
            // RunCompare has waited for completion.
            var worker = new CompareWorker(left, right);
            RunCompare(worker);

            Assert.True(worker.AreDifferences);
        }

        [Fact]
        public void DriveWithoutLogicInputsComparesWithA900S2()
        {
            // Comparing across drive kinds goes through the alias map, so it is loaded first; the
            // test passes if any result is posted.
            ParUtilities.LoadAliasMap();
            var worker = new CompareWorker(WithNoFunction(OpenParx(Data("hpv600_min.parx"))), OpenLegacy(Data("hpv900s2_min.par")));

            Assert.NotEmpty(RunCompare(worker));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LogicInputMissingOnTheOtherDriveIsReported(bool asHpv900S1)
        {
            ParUtilities.LoadAliasMap();
            ParxFile quattro = WithNoFunction(OpenLegacy(Data("quattro_min.par")));
            ParxFile hpv900s2 = OpenLegacy(Data("hpv900s2_min.par"));
            // With the flag set, the Quattro file's drive is replaced by the one ParseDrive builds
            // from this code, so the same report is checked with that drive on the left.
            if (asHpv900S1)
                quattro.Drive = ParItemFactory.ParseDrive("A295");

            var results = RunCompare(new CompareWorker(quattro, hpv900s2));

            // Exactly one DoesNotExistResult may carry a logic configuration item on the left, and
            // its right side must be empty.
            var missing = Assert.Single(results.OfType<DoesNotExistResult>(), r => r.Left is LogicConfParItem);
            Assert.True(missing.IsRightNull);
        }
    }
}
