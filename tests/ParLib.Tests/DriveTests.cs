using System.ComponentModel;
using ParLib.Drives;
using ParLib.Items;
using ParLib.Protocols;
using ParLib.Workers;
using Xunit;
using static ParLib.Tests.FileJobsTests;

namespace ParLib.Tests
{
    /// <summary>
    /// Every class tagged with this collection name runs without parallelism, since each one uses
    /// the single static COMPort.
    /// </summary>
    [CollectionDefinition("serial", DisableParallelization = true)]
    public class SerialCollection
    {
    }

    /// <summary>
    /// The jobs of the app that talk to a drive, against the stand-in drive (stubs/FakeDrive) on a
    /// pseudo-terminal, chained as MainWindow chains them.
    /// </summary>
    [Collection("serial")]
    public class DriveTests : IDisposable
    {
        /// <summary>
        /// The drive set by Start, kept so that Dispose can stop it; it is still null if a test
        /// fails before starting one.
        /// </summary>
        private FakeDrive.FakeDrive drive;

        static DriveTests()
        {
            // SerialPort raises DataReceived on the thread pool while detection holds two pool
            // threads waiting; a 2-core machine's minimum would starve it.
            ThreadPool.SetMinThreads(8, 8);
            ParUtilities.LoadAliasMap(); // as the app's start does
        }

        /// <summary>
        /// xUnit calls this after each test, whether it passed or not, so the next test begins with
        /// a closed port even when an assertion stopped a job midway.
        /// </summary>
        public void Dispose()
        {
            COMPort.Close();
            drive?.Stop();
        }

        private FakeDrive.FakeDrive Start(string kind, string file)
        {
            // A path that exists is used as given, as with the temporary register table; any other
            // name is looked up in the test Data folder.
            return drive = FakeDrive.FakeDrive.Start(kind, File.Exists(file) ? file : Data(file));
        }

        /// <summary>
        /// MainWindow.ConnectToDrive: the guesser leaves COMPort open at the drive's rate.
        /// </summary>
        internal (EDriveType type, string version) Detect()
        {
            EDriveType type = EDriveType.NONE;
            string version = null;
            var done = new ManualResetEventSlim();
            var guesser = new DriveGuesser();
            // getDriveType must accept the port; the callback stores the type and version and sets
            // done so that the test thread can go on.
            Assert.True(guesser.getDriveType(drive.PortName, (t, v) => { type = t; version = v; done.Set(); }));
            guesser.RunWorkerAsync();
            // A 60-second limit makes a detection that never finishes fail the test instead of
            // hanging it.
            Assert.True(done.Wait(60000));
            return (type, version);
        }

        internal static RunWorkerCompletedEventArgs Run(BackgroundWorker worker, bool cancel = false)
        {
            var done = new ManualResetEventSlim();
            RunWorkerCompletedEventArgs result = null;
            // The handler is attached before the start so that a quick completion is not missed.
            worker.RunWorkerCompleted += (s, e) => { result = e; done.Set(); };
            worker.RunWorkerAsync();
            if (cancel)
            {
                worker.CancelAsync(); // as a progress dialog's close does
            }
            Assert.True(done.Wait(60000));
            // A worker's exception only shows up in the completed args; rethrowing it on the test
            // thread lets Assert.Throws in the firmware tests catch the TimeoutException.
            if (result.Error != null)
            {
                throw result.Error;
            }
            // The args are returned so that callers can read Cancelled.
            return result;
        }

        // MainWindow.DownloadFromDrive for an M1000: the detected version is the drive's.
        private MemoBusDownloadWorker DownloadM1000()
        {
            var (type, version) = Detect();
            Assert.Equal(EDriveType.M1000, type);
            var downloader = new MemoBusDownloadWorker(2000, new M1000 { Version = version });
            Run(downloader);
            // The port is closed after the download so that a later Detect can open it again, as
            // the upload test does before its second download.
            COMPort.Close();
            return downloader;
        }

        private List<ParItem> DownloadLegacy()
        {
            Assert.Equal(EDriveType.HPV900S2, Detect().type);
            var downloader = new DownloadWorker(2000, false);
            Run(downloader);
            COMPort.Close();
            return downloader.Items;
        }

        [Fact]
        public void DetectsM1000()
        {
            Start("m1000", "m1000.regs");

            Assert.Equal((EDriveType.M1000, "10105_3"), Detect());
            // The rate is read from the slave side of the pseudo-terminal, so it shows the speed
            // the PC left the port at after detection.
            Assert.Equal(115200, drive.BaudRate);
        }

        [Fact]
        public void DetectsLegacyDriveAt19200WithDtrAndRts()
        {
            Start("hpv900s2", "hpv900s2_min.par");

            Assert.Equal((EDriveType.HPV900S2, "012345"), Detect());
        }

        [Fact]
        public void DetectsHpvInProgrammingMode()
        {
            Start("hpv-prog", "hpv900s2_min.par");

            Assert.Equal(EDriveType.HPV_IN_PROGRAMMING_MODE, Detect().type);
        }

        [Fact]
        public void DownloadsM1000Parameters()
        {
            Start("m1000", "m1000.regs");

            var downloader = DownloadM1000();

            var gain = downloader.Parameters.OfType<M1000NumericParItem>().Single(p => p.StandardName == "C5-01");
            // Value, maximum, minimum and default are compared as one tuple, so a failure shows
            // all four: 300, 30000, 0 and 1000.
            Assert.Equal((300, 30000, 0, 1000), (gain.Value, gain.EnglishMax, gain.EnglishMin, gain.DefaultValue));
            Assert.Equal(2, gain.decimalDigits);
            Assert.Equal("sec", System.Text.Encoding.ASCII.GetString(gain.EnglishFormat));
            var units = downloader.Parameters.OfType<M1000ListParItem>().Single(p => p.Name == "Display Units");
            Assert.Equal(6, units.Value);
            // The first parameter of the drive's table and of the standard menu.
            Assert.Contains(downloader.Parameters, p => p.StandardName == "o1-25");
            Assert.Contains(downloader.Parameters, p => p.Name == "b1-01");
            // The app's menu tree places A0 and C0 items by submenu number; a group outside A1-A5
            // and C1-C5 gives -1 and the export and print throw.
            Assert.DoesNotContain(downloader.Parameters, p => (p.MenuNo == 1 || p.MenuNo == 2) && p.SubMenuNo < 0);
        }

        [Fact]
        public void DownloadWithoutModifiedListReadsEachDefault()
        {
            Start("m1000", "m1000.regs");
            // With the modified list refused, the default of 1000 must still arrive by another
            // path.
            drive.RefuseModifiedList = true;

            var downloader = DownloadM1000();

            Assert.Equal(1000, downloader.Parameters.OfType<M1000NumericParItem>().Single(p => p.StandardName == "C5-01").DefaultValue);
        }

        [Fact]
        public void ReopenedPortStillReceives()
        {
            Start("m1000", "m1000.regs");
            Detect();
            // Detection leaves COMPort open; closing and reopening it, then asking for the
            // modified list, checks that the reopened port still gets replies.
            COMPort.Close();
            COMPort.Open();

            Assert.True(MemoBusDownloadWorker.GetModifiedList(out List<int> modified));
        }

        [Fact]
        public void ReadsAModifiedListOfMoreThan120Registers()
        {
            // A temporary table holds the stock m1000 registers plus 130 more, numbered 5000 to
            // 5129, each written in the table's own line format.
            string regs = Path.GetTempFileName();
            File.WriteAllLines(regs, File.ReadAllLines(Data("m1000.regs"))
                .Concat(Enumerable.Range(5000, 130).Select(reg => $"{reg} 1 10 0 0")));
            Start("m1000", regs);
            Detect();

            // The 130 added entries take the list past 120 registers, and GetModifiedList must
            // still return all of them.
            Assert.True(MemoBusDownloadWorker.GetModifiedList(out List<int> modified));

            Assert.Equal(131, modified.Count); // C5-01 and the 130
        }

        [Fact]
        public void UploadsM1000ValuesAndStoresThemToRom()
        {
            Start("m1000", "m1000.regs");
            ParxFile file = OpenParx(Data("m1000_min.parx"));
            // C5-01 is raised from the drive's 300 to 450.
            file.Items.Single(p => p.StandardName == "C5-01").Value = 450;

            var (type, version) = Detect();
            var uploader = new MemoBusUploadWorker(file.Items, 2000) { Drive = new M1000 { Version = version }, AutoCloseSerialPort = true };
            Run(uploader);
            COMPort.Close();

            // No errors, at least one store to ROM and a fresh download reading 450 together show
            // that the value reached the drive and was kept.
            Assert.Empty(uploader.LoggedErrors);
            Assert.True(drive.RomWrites > 0);
            var again = DownloadM1000();
            Assert.Equal(450, again.Parameters.Single(p => p.StandardName == "C5-01").Value);
        }

        [Fact]
        public void RefusedWriteIsLoggedNotDone()
        {
            Start("m1000", "m1000.regs");
            ParxFile file = OpenParx(Data("m1000_min.parx"));
            // 40000 is above the 30000 maximum that the download test reads for C5-01, so the
            // drive refuses it.
            file.Items.Single(p => p.StandardName == "C5-01").Value = 40000;

            var (type, version) = Detect();
            var uploader = new MemoBusUploadWorker(file.Items, 2000) { Drive = new M1000 { Version = version } };
            Run(uploader);

            // Exactly one error is logged, and it names the parameter by its display name.
            Assert.Contains("ASR P Gain 1", Assert.Single(uploader.LoggedErrors).ToString());
            // The register still reads 300, so the refused value was not written.
            Assert.Equal(300, drive.Registers[3501].Value);
        }

        [Fact]
        public void UploadFromFileLogsRefusedWrite()
        {
            Start("m1000", "m1000.regs");
            ParxFile file = OpenParx(Data("m1000_min.parx"));
            file.Items.Single(p => p.StandardName == "C5-01").Value = 40000;
            // The edited file is saved and the upload is given only the path, so the worker reads
            // the file itself.
            string path = Path.GetTempFileName() + ".parx";
            new SaveWorker(file.Drive, file.Items, path, "1.0.0.0").RunWorkerSync();

            var (type, version) = Detect();
            var uploader = new MemoBusUploadWorker(path, 2000) { Drive = new M1000 { Version = version } };
            Run(uploader);
            // With no drive set, the file's drive is used.
            var withFilesDrive = new MemoBusUploadWorker(path, 2000);
            Run(withFilesDrive);

            // Both uploads, with or without a drive set, must log the same single refusal.
            Assert.Single(uploader.LoggedErrors);
            Assert.Single(withFilesDrive.LoggedErrors);
        }

        [Fact]
        public void RefusedSpecialValueShowsTheDrivesMaximum()
        {
            Start("m1000", "m1000.regs");
            ParxFile file = OpenParx(Data("m1000_min.parx"));
            // An A1-02 list item with value 9 is added; the upload then asks whether to continue.
            file.Items.Add(new M1000ListParItem { Name = "Control Method", StandardName = "A1-02", MenuNo = 3, Value = 9 });
            var shown = new StringWriter();
            TextWriter error = Console.Error;
            Console.SetError(shown);
            System.Windows.MessageBox.Answer = System.Windows.MessageBoxResult.Yes; // to "Continue with upload?"

            var (type, version) = Detect();
            try
            {
                Run(new MemoBusUploadWorker(file.Items, 2000) { Drive = new M1000 { Version = version } });
            }
            finally
            {
                System.Windows.MessageBox.Answer = System.Windows.MessageBoxResult.None;
                Console.SetError(error);
            }

            // The message must give the drive's maximum of 7, and register 1102 must still read 3,
            // so the refused 9 was not written.
            Assert.Contains("the max value is 7", shown.ToString());
            Assert.Equal(3, drive.Registers[1102].Value);
        }

        [Fact]
        public void DownloadsLegacyDrive()
        {
            Start("hpv900s2", "hpv900s2_min.par");

            var items = DownloadLegacy();

            // The list arrives in chunks that are joined into ten positions, as in
            // OpenLegacyJoinsListChunksOfHpv900S2.
            Assert.Equal(10, items.OfType<ListParItem>().Single(i => i.Name == "Brake Opn Src").Positions.Count);
            Assert.Contains(items, i => i is NumericParItem);
        }

        [Fact]
        public void UploadsLegacyValuesAndSavesToFlash()
        {
            Start("hpv900s2", "hpv900s2_min.par");
            ParxFile file = OpenLegacy(Data("hpv900s2_min.par"));
            var numeric = file.Items.OfType<NumericParItem>().Single();
            numeric.Value += 1;

            // Without --advanced-user: the drive's own image is downloaded, the file's values are
            // copied into it, and that image is uploaded.
            var image = new ParxFile { Drive = file.Drive, Items = DownloadLegacy() };
            // The work method runs directly on the test thread, so the copy is done before the
            // next step; Detect is needed again because DownloadLegacy closed the port.
            new SynchronizeWorker(file, image).SynchronizeWorker_DoWork(null, null);
            Assert.Equal(EDriveType.HPV900S2, Detect().type);
            Run(new UploadWorker(image.Items, 2000));

            // The drive's record at the item's menu, submenu and item number must hold the new
            // value, and flash must have been saved exactly once.
            Assert.Equal(numeric.Value, drive.RecordValue(numeric.MenuNo, numeric.SubMenuNo, numeric.ItemNo));
            Assert.Equal(1, drive.FlashSaves);
        }

        [Fact]
        public void CancelledLegacyUploadStopsBeforeSavingToFlash()
        {
            Start("hpv900s2", "hpv900s2_min.par");
            ParxFile file = OpenLegacy(Data("hpv900s2_min.par"));
            Assert.Equal(EDriveType.HPV900S2, Detect().type);

            // Cancel is requested right after the start; the completed args must report Cancelled
            // and the drive must show no flash save.
            Assert.True(Run(new UploadWorker(file.Items, 2000), cancel: true).Cancelled);
            Assert.Equal(0, drive.FlashSaves);
        }

        [Fact]
        public void UploadsFirmwareToProgrammingModeDrive()
        {
            Start("hpv-prog", "hpv900s2_min.par");
            Assert.Equal(EDriveType.HPV_IN_PROGRAMMING_MODE, Detect().type);

            Run(new UploadFirmwareWorker(new Hpv900S2(), Data("firmware_min.hex"), 2000, true));

            // Every line of the hex file must reach the drive in order, and the drive must report
            // the transfer complete.
            Assert.Equal(File.ReadAllLines(Data("firmware_min.hex")), drive.HexLines);
            Assert.True(drive.Completed);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FirmwareUploadStopsOnAWrongEcho(bool truncated)
        {
            Start("hpv-prog", "hpv900s2_min.par");
            // Each echo is made wrong: for a line ABCD, truncated gives ABC, and otherwise the
            // last two characters become 00, giving AB00.
            drive.EchoOf = line => truncated ? line.Substring(0, line.Length - 1) : line.Substring(0, line.Length - 2) + "00";
            Assert.Equal(EDriveType.HPV_IN_PROGRAMMING_MODE, Detect().type);

            // Run rethrows the worker's TimeoutException, and no burn may have happened.
            Assert.Throws<TimeoutException>(() => Run(new UploadFirmwareWorker(new Hpv900S2(), Data("firmware_min.hex"), 2000, true)));
            Assert.Equal(0, drive.Burns);
        }

        [Fact]
        public void FirmwareUploadWithoutAnswerFails()
        {
            Start("m1000", "m1000.regs");
            // The port is opened by hand at 115200, without detection, to a drive started as m1000
            // rather than in programming mode.
            COMPort.Initilize(drive.PortName, 115200, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
            COMPort.Open();

            Assert.Throws<TimeoutException>(() => Run(new UploadFirmwareWorker(new Hpv900S2(), Data("firmware_min.hex"), 2000, true)));
        }
    }
}
