// Stand-in for a drive on a serial port, as a console program: plays one drive on a
// pseudo-terminal, prints the port name to give the app, and answers until Ctrl+C.
using System.Runtime.InteropServices;

namespace FakeDrive;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: FakeDrive KIND FILE");
            Console.Error.WriteLine("  KIND: m1000 | hpv1000 (FILE: register table), hpv600 | hpv900s1 | hpv900s2 | quattro (FILE: .par),");
            Console.Error.WriteLine("        hpv-prog | quattro-prog (FILE: .par or 12-character identity); prints the port to use; Ctrl+C or SIGTERM stops");
            return 2;
        }
        FakeDrive drive = FakeDrive.Start(args[0], args[1]);
        Console.WriteLine(drive.PortName);
        var stopped = new ManualResetEventSlim();
        Console.CancelKeyPress += (s, e) =>
        {
            e.Cancel = true;
            stopped.Set();
        };
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c =>
        {
            c.Cancel = true;
            stopped.Set();
        });
        stopped.Wait();
        drive.Stop();
        return 0;
    }
}
