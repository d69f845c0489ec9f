// Example: detect the drive on a serial port, download its parameters with the worker the app
// uses for that drive, and save them as a .parx file.
// usage: Download PORT FILE.parx
using System.ComponentModel;
using ParLib;
using ParLib.Drives;
using ParLib.Items;
using ParLib.Protocols;
using ParLib.Workers;

// SerialPort raises DataReceived on the thread pool while detection keeps two pool threads waiting.
ThreadPool.SetMinThreads(8, 8);
// Loaded once at the start, as the app does: HPV900 S2 names are matched through it.
ParUtilities.LoadAliasMap();

var detected = new ManualResetEventSlim();
EDriveType type = EDriveType.NONE;
string version = null;
var guesser = new DriveGuesser();
guesser.getDriveType(args[0], (t, v) => { type = t; version = v; detected.Set(); });
guesser.RunWorkerAsync();
detected.Wait();
Console.WriteLine($"{type} {version}");

Drive drive;
List<ParItem> items;
string hash = null, number = null;
if (type == EDriveType.M1000 || type == EDriveType.HPV1000)
{
    var downloader = new MemoBusDownloadWorker(2000, type == EDriveType.M1000 ? new M1000 { Version = version } : new HPV1000 { Version = version });
    Run(downloader);
    downloader.GetDatabaseVersion(out hash, out number);
    (drive, items) = (downloader.Drive, downloader.Parameters);
}
else if (type == EDriveType.QUATTRO || type == EDriveType.HPV600 || type == EDriveType.HPV900S1 || type == EDriveType.HPV900S2)
{
    var downloader = new DownloadWorker(2000, false);
    Run(downloader);
    (drive, items) = (downloader.Drive, downloader.Items);
}
else
{
    Console.Error.WriteLine("No drive to download from.");
    return 1;
}
COMPort.Close();

new SaveWorker(drive, items, args[1], "1.0.0.0", null, null, hash, number).RunWorkerSync();
Console.WriteLine($"{items.Count} parameters saved to {args[1]}");
return 0;

static void Run(BackgroundWorker worker)
{
    var done = new ManualResetEventSlim();
    Exception error = null;
    worker.RunWorkerCompleted += (s, e) => { error = e.Error; done.Set(); };
    worker.RunWorkerAsync();
    done.Wait();
    if (error != null)
    {
        throw error;
    }
}
