// Stand-in plumbing for the drive's serial port: a Linux pseudo-terminal. The PC side (ParLib's
// COMPort through .NET's SerialPort) opens the slave path; the stand-in drive reads and writes the
// master side and reads the baud rate the PC set on the slave.
using System.Runtime.InteropServices;

namespace FakeDrive;

internal sealed class Pty : IDisposable
{
    private const int O_RDWR = 2, O_NOCTTY = 0x100;
    private const short POLLIN = 1, POLLERR = 8, POLLHUP = 0x10;
    private const int TCSANOW = 0;
    private const int EIO = 5, EINTR = 4, EAGAIN = 11;

    [StructLayout(LayoutKind.Sequential)]
    private struct PollFd { public int fd; public short events; public short revents; }

    [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
    [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
    [DllImport("libc", SetLastError = true)] private static extern nint read(int fd, byte[] buf, nint count);
    [DllImport("libc", SetLastError = true)] private static extern nint write(int fd, byte[] buf, nint count);
    [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, nuint nfds, int timeout);
    [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
    // struct termios is 60 bytes with glibc on Linux; the buffers are larger to be safe.
    [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int action, byte[] termios);
    [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
    [DllImport("libc")] private static extern uint cfgetispeed(byte[] termios);

    private int fd;
    public string SlavePath { get; }

    public Pty()
    {
        fd = posix_openpt(O_RDWR | O_NOCTTY);
        if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0)
            throw new IOException("Cannot open a pseudo-terminal (errno " + Marshal.GetLastWin32Error() + ")");
        SlavePath = Marshal.PtrToStringAnsi(ptsname(fd));
        // Raw until the PC opens the port (then SerialPort sets its own raw mode and speed), so
        // the slave never echoes the drive's replies back to it.
        var t = new byte[128];
        if (tcgetattr(fd, t) == 0)
        {
            cfmakeraw(t);
            tcsetattr(fd, TCSANOW, t);
        }
    }

    /// <summary>
    /// Waits up to timeoutMs for bytes. Returns the count read, 0 on timeout, -1 while the PC has
    /// the port closed (hang-up / EIO).
    /// </summary>
    public int Read(byte[] buffer, int timeoutMs)
    {
        var p = new PollFd { fd = fd, events = POLLIN };
        int rc = poll(ref p, 1, timeoutMs);
        if (rc == 0)
            return 0;
        if (rc < 0)
            return Marshal.GetLastWin32Error() == EINTR ? 0 : -1;
        if ((p.revents & POLLIN) == 0)
            return -1;
        nint n = read(fd, buffer, buffer.Length);
        if (n > 0)
            return (int)n;
        int err = Marshal.GetLastWin32Error();
        return err == EINTR || err == EAGAIN ? 0 : -1;
    }

    public void Write(byte[] data)
    {
        // A reply the PC does not wait for (port closed) is lost, as on a real line.
        write(fd, data, data.Length);
    }

    /// <summary>The input speed the PC set on the slave, in baud (0 if unknown).</summary>
    public int Speed()
    {
        var t = new byte[128];
        if (tcgetattr(fd, t) != 0)
            return 0;
        uint s = cfgetispeed(t);
        switch (s)
        {
            case 0x09: return 1200;
            case 0x0B: return 2400;
            case 0x0C: return 4800;
            case 0x0D: return 9600;
            case 0x0E: return 19200;
            case 0x0F: return 38400;
            case 0x1001: return 57600;
            case 0x1002: return 115200;
            case 0x1003: return 230400;
            default: return (int)s; // a C library that returns plain baud numbers
        }
    }

    public void Dispose()
    {
        if (fd >= 0)
        {
            close(fd);
            fd = -1;
        }
    }
}
