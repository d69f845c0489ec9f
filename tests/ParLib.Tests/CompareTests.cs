using ParLib;
using ParLib.Compare.Results;
using ParLib.Items;
using ParLib.Workers;
using Xunit;
using static ParLib.Tests.FileJobsTests;

namespace ParLib.Tests
{
    public class CompareTests
    {
        private static NumericResult CompareNumeric(ParxFile left, ParxFile right)
        {
            return RunCompare(new CompareWorker(WithNoFunction(left), WithNoFunction(right))).OfType<NumericResult>().Single();
        }

        [Fact]
        public void EachValueIsReadWithItsOwnFormat()
        {
            ParxFile left = OpenParx(Data("hpv600_min.parx"));
            ParxFile right = OpenParx(Data("hpv600_min.parx"));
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
            right.Items.OfType<ListParItem>().Single().Value = 1; // METRIC

            var result = CompareNumeric(left, right);

            Assert.True(result.IsUnitStringDifferent);
            Assert.True(result.HasDifferences);
        }

        [Fact]
        public void LogicInputMissingOnTheOtherDriveIsReported()
        {
            ParUtilities.LoadAliasMap();
            ParxFile quattro = WithNoFunction(OpenLegacy(Data("quattro_min.par")));
            ParxFile hpv900s2 = OpenLegacy(Data("hpv900s2_min.par"));

            var results = RunCompare(new CompareWorker(quattro, hpv900s2));

            var missing = Assert.Single(results.OfType<DoesNotExistResult>(), r => r.Left is LogicConfParItem);
            Assert.True(missing.IsRightNull);
        }
    }
}
