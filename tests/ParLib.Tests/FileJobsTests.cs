/*
 * Tests opening legacy .par and .parx files, saving, the alias map and a basic compare. It also
 * holds helpers that the other test classes import statically. Data resolves test files,
 * OpenLegacy and OpenParx run an open worker's DoWork directly on the calling thread, RunCompare
 * gathers compare results, and WithNoFunction adds the logic function entry. The assembly
 * attribute keeps every test class running in sequence, not only the serial collection.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.Serialization;
using ParLib;
using ParLib.Compare.Results;
using ParLib.Drives;
using ParLib.Items;
using ParLib.Workers;
using Xunit;

// The alias map is one file and one map for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ParLib.Tests
{
    public class FileJobsTests
    {
        /// <summary>
        /// Names are resolved against a Data folder beside the running test assembly.
        /// </summary>
        internal static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

        internal static ParxFile OpenLegacy(string path)
        {
            var worker = new OpenLegacyWorker(path);
            // DoWork is called with null sender and args, so the file opens synchronously and any
            // failure reaches the test as an exception.
            worker.Open_DoWork(null, null);
            return worker.ParxFile;
        }

        internal static ParxFile OpenParx(string path)
        {
            var worker = new OpenWorker(path);
            worker.Open_DoWork(null, null);
            return worker.ParxFile;
        }

        [Fact]
        public void OpenLegacyReadsDriveAndRecords()
        {
            ParxFile parx = OpenLegacy(Data("hpv600_min.par"));

            // The file holds one record: a numeric item with value 350 and a maximum of 1600.
            Assert.IsType<Hpv600>(parx.Drive);
            var item = Assert.IsType<NumericParItem>(Assert.Single(parx.Items));
            Assert.Equal("Contract Car Spd", item.Name);
            Assert.Equal(350, item.Value);
            Assert.Equal(1600, item.EnglishMax);
        }

        [Fact]
        public void OpenLegacyJoinsListChunksOfHpv900S2()
        {
            ParxFile parx = OpenLegacy(Data("hpv900s2_min.par"));

            Assert.IsType<Hpv900S2>(parx.Drive);
            var list = parx.Items.OfType<ListParItem>().Single();
            Assert.Equal(10, list.Positions.Count);
        }

        [Fact]
        public void OpenLegacyRefusesTruncatedRecord()
        {
            string path = Path.GetTempFileName();
            // Only the first 40 bytes are kept, which leaves a record incomplete, and the open
            // must throw InvalidDataException.
            File.WriteAllBytes(path, File.ReadAllBytes(Data("hpv600_min.par")).Take(40).ToArray());

            Assert.Throws<InvalidDataException>(() => OpenLegacy(path));
            // A record whose body is shorter than its type's is no item.
            Assert.Null(ParItemFactory.Build(null, new byte[] { 1, 0, 0, NumericParItem.TYPEID, 0, 0 }, 0));
        }

        [Fact]
        public void OpenParxReadsDriveAndItems()
        {
            ParxFile parx = OpenParx(Data("hpv600_min.parx"));

            Assert.IsType<Hpv600>(parx.Drive);
            Assert.Equal(350, parx.Items.OfType<NumericParItem>().Single().Value);
            Assert.Equal(2, parx.Items.OfType<ListParItem>().Single().Positions.Count);
        }

        [Fact]
        public void OpenParxRefusesCorruptFile()
        {
            string path = Path.GetTempFileName();
            // The root element is in a foreign namespace; the open throws
            // InvalidOperationException wrapping the SerializationException from the read.
            File.WriteAllText(path, "<ParxFile xmlns=\"urn:not-parlib\"><Drive/></ParxFile>");

            var ex = Assert.Throws<InvalidOperationException>(() => OpenParx(path));
            Assert.IsType<SerializationException>(ex.InnerException);
        }

        [Fact]
        public void SavedItemsOpenAgain()
        {
            ParxFile legacy = OpenLegacy(Data("quattro_min.par"));
            string path = Path.GetTempFileName() + ".parx";

            // RunWorkerSync saves on the test thread; the hash and version are passed so that the
            // reopened file can be checked to carry them.
            new SaveWorker(legacy.Drive, legacy.Items, path, "1.0.0.0", databaseHash: "abc", databaseVersion: "7").RunWorkerSync();
            ParxFile again = OpenParx(path);

            Assert.IsType<Quattro>(again.Drive);
            // Names and values are compared in order, pair by pair.
            Assert.Equal(legacy.Items.Select(i => (i.Name, i.Value)), again.Items.Select(i => (i.Name, i.Value)));
            Assert.Equal("abc", again._DatabaseHash);
            Assert.Equal("7", again._DatabaseVersion);
        }

        [Fact]
        public void AddedAliasIsKnownAfterSavingAndLoading()
        {
            // Loading, adding, saving and then loading again shows that the alias is read back
            // from the saved map, not only held in memory.
            ParUtilities.LoadAliasMap();
            ParUtilities.AddAlias(new NumericParItem { Name = "Spare Speed Alias" });
            ParUtilities.SaveAliasMap();

            ParUtilities.LoadAliasMap();

            Assert.True(ParUtilities.IsAlias("Spare Speed Alias"));
        }

        internal static List<object> RunCompare(CompareWorker worker)
        {
            var results = new ConcurrentQueue<object>();
            var done = new ManualResetEventSlim();
            Exception error = null;
            // Only reports carrying a UserState are results; a ConcurrentQueue is used because the
            // handlers can run on other threads.
            worker.ProgressChanged += (s, e) => { if (e.UserState != null) results.Enqueue(e.UserState); };
            worker.RunWorkerCompleted += (s, e) => { error = e.Error; done.Set(); };
            worker.RunWorkerAsync();
            // The compare must finish within ten seconds.
            Assert.True(done.Wait(10000));
            Thread.Sleep(300); // progress reports are posted to the thread pool
            // A worker error fails the test only after the wait, once the results are gathered.
            Assert.Null(error);
            return results.ToList();
        }

        // A drive's file always holds the logic function "NO FUNCTION" that the compare measures against.
        internal static ParxFile WithNoFunction(ParxFile parx)
        {
            // The item is added to the given file's own list and that same file is returned, so
            // the helper can wrap an open call directly.
            parx.Items.Add(new LogicFuncParItem { Name = "NO FUNCTION", MenuNo = 4, SubMenuNo = 1, TypeNo = LogicFuncParItem.TYPEID });
            return parx;
        }

        [Fact]
        public void CompareFindsPlantedDifference()
        {
            ParxFile left = WithNoFunction(OpenParx(Data("hpv600_min.parx")));
            ParxFile right = WithNoFunction(OpenParx(Data("hpv600_min.parx")));
            // The right value goes from 350 to 400.
            right.Items.OfType<NumericParItem>().Single().Value = 400;

            var worker = new CompareWorker(left, right);
            var results = RunCompare(worker).OfType<DiffResult>().ToList();

            // The same drive kind on both sides must count as compatible, the numeric change must
            // show, and the untouched list must have no differences.
            Assert.True(worker.AreDriveTypesCompatible);
            var numeric = results.OfType<NumericResult>().Single();
            Assert.True(numeric.IsValueDifferent);
            Assert.False(results.OfType<ListResult>().Single().HasDifferences);
        }
    }
}
