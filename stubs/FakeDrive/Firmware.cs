// Stand-in for an HPV or Quattro drive in programming mode: the firmware loader's serial side.
// Commands 'C'+letter(+sector)+checksum are answered 'S'+letter+status+error+checksum; the version
// as "Sv" + the 12-byte identity; Intel HEX lines are kept and echoed verbatim (unless a test
// sets EchoOf).
namespace FakeDrive;

public partial class FakeDrive
{
    private readonly List<string> hexLines = new List<string>();
    private readonly List<int> erasedSectors = new List<int>();

    /// <summary>HEX lines received since the last reset, as sent (without CR/LF).</summary>
    public IReadOnlyList<string> HexLines { get { lock (sync) return hexLines.ToList(); } }
    public IReadOnlyList<int> ErasedSectors { get { lock (sync) return erasedSectors.ToList(); } }
    public int Burns { get; private set; }
    public bool Completed { get; private set; }
    /// <summary>What is echoed for a HEX line: the line itself, unless a test sets otherwise.</summary>
    public Func<string, string> EchoOf { get; set; } = line => line;

    private byte[] AnswerFirmware(byte[] chunk)
    {
        for (int i = 0; i < chunk.Length; i++)
        {
            if (chunk[i] == (byte)':')
            {
                int end = i;
                while (end < chunk.Length && chunk[end] != '\r' && chunk[end] != '\n')
                    end++;
                string line = System.Text.Encoding.ASCII.GetString(chunk[i..end]);
                hexLines.Add(line);
                return System.Text.Encoding.ASCII.GetBytes(EchoOf(line));
            }
            if (chunk[i] != (byte)'C' || i + 2 >= chunk.Length)
                continue;
            byte command = chunk[i + 1];
            switch (command)
            {
                case (byte)'R':
                    hexLines.Clear();
                    erasedSectors.Clear();
                    Burns = 0;
                    Completed = false;
                    return Status('r');
                case (byte)'P': return Status('p');
                case (byte)'V':
                    var v = new byte[14];
                    v[0] = (byte)'S';
                    v[1] = (byte)'v';
                    identity.CopyTo(v, 2);
                    return v;
                case (byte)'E':
                    if (i + 3 >= chunk.Length)
                        return null;
                    erasedSectors.Add(chunk[i + 2]);
                    return Status('e');
                case (byte)'L': return Status('l');
                case (byte)'B':
                    Burns++;
                    return Status('b');
                case (byte)'U':
                    Completed = true;
                    return Status('u');
            }
        }
        return null;
    }

    private static byte[] Status(char command)
    {
        var s = new byte[] { (byte)'S', (byte)command, 0, 0, 0 };
        s[4] = (byte)-Sum(s, 0, 4);
        return s;
    }
}
