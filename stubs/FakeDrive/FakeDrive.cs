// Stand-in for one drive on the serial line, the device ParLib's COMPort talks to: a legacy drive
// (HPV600, HPV900 S1, HPV900 S2, Quattro) loaded from a .par file, an M1000 or HPV1000 loaded from
// a register table, or an HPV or Quattro in programming mode. It answers on a pseudo-terminal
// (PortName is the port to give ParLib), only at the drive's own baud rate, one reply per request.
namespace FakeDrive;

public partial class FakeDrive
{
    private enum Mode { MemoBus, Legacy, Firmware }

    /// <summary>Requests are delimited by this much silence on the line.</summary>
    private const int IdleGapMs = 10;

    private readonly Mode mode;
    private readonly object sync = new object();
    private Pty pty;
    private Thread thread;
    private volatile bool running;

    /// <summary>m1000, hpv1000, hpv600, hpv900s1, hpv900s2, quattro, hpv-prog or quattro-prog.</summary>
    public string Kind { get; }
    /// <summary>The slave end of the pseudo-terminal: the port name to give ParLib.</summary>
    public string PortName { get; private set; }
    /// <summary>The rate the drive listens and answers at now.</summary>
    public int BaudRate { get; private set; }

    public static FakeDrive Start(string kind, string dataFile)
    {
        var drive = new FakeDrive(kind, dataFile);
        drive.pty = new Pty();
        drive.PortName = drive.pty.SlavePath;
        drive.running = true;
        drive.thread = new Thread(drive.Run) { IsBackground = true, Name = "FakeDrive " + drive.Kind };
        drive.thread.Start();
        return drive;
    }

    public void Stop()
    {
        running = false;
        thread?.Join();
        pty?.Dispose();
        pty = null;
    }

    private FakeDrive(string kind, string dataFile)
    {
        Kind = kind.ToLowerInvariant();
        switch (Kind)
        {
            case "m1000":
            case "hpv1000":
                mode = Mode.MemoBus;
                BaudRate = 9600;
                LoadRegisters(dataFile);
                break;
            case "hpv600":
            case "hpv900s1":
            case "hpv900s2":
            case "quattro":
                mode = Mode.Legacy;
                BaudRate = 19200;
                LoadPar(dataFile);
                break;
            case "hpv-prog":
                mode = Mode.Firmware;
                BaudRate = 115200;
                LoadIdentity(dataFile);
                break;
            case "quattro-prog":
                mode = Mode.Firmware;
                BaudRate = 57600;
                LoadIdentity(dataFile);
                break;
            default:
                throw new ArgumentException("Unknown drive kind: " + kind);
        }
    }

    private void Run()
    {
        var buffer = new byte[4096];
        var request = new List<byte>();
        int requestSpeed = 0;
        while (running)
        {
            int n = pty.Read(buffer, request.Count == 0 ? 50 : IdleGapMs);
            if (n > 0)
            {
                // The rate is taken when the first bytes arrive, before the PC can reopen the port
                // at another rate (as after the MemoBus baud switch).
                if (request.Count == 0)
                    requestSpeed = pty.Speed();
                request.AddRange(buffer.AsSpan(0, n).ToArray());
                continue;
            }
            if (request.Count > 0)
            {
                byte[] frame = request.ToArray();
                request.Clear();
                // Bytes sent at another rate are garbage to a real drive: ignored. The PC reopens
                // the port at 115200 right after writing the baud switch, so the rate read for it
                // may already be the new one; it is only ever sent at the rate just answered.
                if (requestSpeed == BaudRate || IsBaudSwitch(frame))
                {
                    byte[] reply;
                    lock (sync)
                        reply = Answer(frame);
                    if (reply != null && n == 0)
                        pty.Write(reply);
                }
            }
            if (n < 0)
                Thread.Sleep(10); // the PC has the port closed: wait and read again
        }
    }

    private byte[] Answer(byte[] request)
    {
        switch (mode)
        {
            case Mode.MemoBus: return AnswerMemoBus(request);
            case Mode.Legacy: return AnswerLegacy(request);
            default: return AnswerFirmware(request);
        }
    }
}
