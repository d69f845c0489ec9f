// Stand-in for an M1000 / HPV1000 drive's MemoBus side: registers with value, max, min, default
// and detail bytes, loaded from a table file, read and written over MemoBus (address 1, CRC-16).
// Table file: one register a line, "register value max min default [detailhex]", '#' starts a
// comment; numbers in decimal, detailhex = the 18 data bytes of the detail reply (zeros if shorter).
using System.Globalization;

namespace FakeDrive;

public class Register
{
    public int Number { get; set; }
    public ushort Value { get; set; }
    public ushort Max { get; set; }
    public ushort Min { get; set; }
    public ushort Default { get; set; }
    public byte[] Detail { get; set; } = new byte[18];
    /// <summary>Detail word bit 4 (reply bytes 14-15): the value is signed.</summary>
    public bool Signed => (Detail[9] & 0x10) != 0;
}

public partial class FakeDrive
{
    private const byte Address = 0x01, Vendor = 0x67;
    private readonly List<Register> registers = new List<Register>();
    private readonly Dictionary<int, Register> registerByNumber = new Dictionary<int, Register>();

    /// <summary>MemoBus registers by number (C1-01 = 3101).</summary>
    public IReadOnlyDictionary<int, Register> Registers => registerByNumber;
    /// <summary>How many times the PC wrote to ROM (MemoBus "enter").</summary>
    public int RomWrites { get; private set; }
    /// <summary>Set by a test: the modified-list request gets an exception reply.</summary>
    public bool RefuseModifiedList { get; set; }

    private void LoadRegisters(string file)
    {
        foreach (string raw in File.ReadAllLines(file))
        {
            string line = raw.Split('#')[0].Trim();
            if (line.Length == 0)
                continue;
            string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var r = new Register
            {
                Number = int.Parse(f[0], CultureInfo.InvariantCulture),
                Value = Word(f[1]),
                Max = Word(f[2]),
                Min = Word(f[3]),
                Default = Word(f[4]),
            };
            if (f.Length > 5)
                Convert.FromHexString(f[5]).AsSpan(0, Math.Min(18, f[5].Length / 2)).CopyTo(r.Detail);
            registers.Add(r);
            registerByNumber[r.Number & 0xFFFF] = r;
        }
    }

    private static ushort Word(string s) => unchecked((ushort)int.Parse(s, CultureInfo.InvariantCulture));

    /// <summary>
    /// The frame is the CRC-valid tail starting at an address byte; leading noise such as the
    /// 00 00 sent after each open is skipped. Null if there is none.
    /// </summary>
    private static byte[] Frame(byte[] chunk)
    {
        for (int i = 0; i + 6 <= chunk.Length; i++)
        {
            if (chunk[i] == Address && CrcOk(chunk, i, chunk.Length - i))
                return chunk[i..];
        }
        return null;
    }

    private bool IsBaudSwitch(byte[] chunk) => mode == Mode.MemoBus && Frame(chunk)?[1] == 0x72;

    private byte[] AnswerMemoBus(byte[] chunk)
    {
        byte[] f = Frame(chunk);
        if (f == null)
            return null;

        byte function = f[1];
        if (function == 0x72)
        {
            // Baud switch 01 72 00 08: answered by switching to 115200, no reply.
            if (f.Length >= 6 && f[2] == 0x00 && f[3] == 0x08)
                BaudRate = 115200;
            return null;
        }
        if (function == 0x10 && f.Length >= 9 && f[2] == 0x09 && f[3] == 0x00)
        {
            RomWrites++;
            return WithCrc(f[0..6]);
        }
        if (function != Vendor || f.Length < 8)
            return Exception(function, 1);

        byte sub = f[3];
        int reg = f[4] << 8 | f[5];
        switch (sub)
        {
            case 0x03:
            case 0x20:
            case 0x21:
            case 0x22:
            {
                if (!registerByNumber.TryGetValue(reg, out Register r))
                    return Exception(function, 2);
                ushort v = sub == 0x03 ? r.Value : sub == 0x20 ? r.Max : sub == 0x21 ? r.Min : r.Default;
                return WithCrc(new byte[] { Address, Vendor, 0x00, sub, 0x00, 0x02, (byte)(v >> 8), (byte)v });
            }
            case 0x26:
            {
                if (!registerByNumber.TryGetValue(reg, out Register r))
                    return Exception(function, 2);
                var reply = new List<byte> { Address, Vendor, 0x00, sub, 0x00, 18 };
                reply.AddRange(r.Detail);
                return WithCrc(reply.ToArray());
            }
            case 0x63:
            {
                if (RefuseModifiedList)
                    return Exception(function, 1);
                // Modified list: registers whose value differs from their default, entries
                // start..start+count-1 (1-based), as big-endian register numbers.
                int count = f.Length >= 10 ? f[6] << 8 | f[7] : 0;
                var modified = registers.Where(x => x.Value != x.Default).Skip(Math.Max(0, reg - 1)).Take(count).ToList();
                var reply = new List<byte> { Address, Vendor, 0x00, sub, (byte)(modified.Count * 2 >> 8), (byte)(modified.Count * 2) };
                foreach (Register m in modified)
                {
                    reply.Add((byte)(m.Number >> 8));
                    reply.Add((byte)m.Number);
                }
                return WithCrc(reply.ToArray());
            }
            case 0x0E:
            {
                // Write: 01 67 00 0E 00 01 00 02 RH RL VH VL CRC
                if (f.Length < 14)
                    return Exception(function, 3);
                int wreg = f[8] << 8 | f[9];
                ushort v = (ushort)(f[10] << 8 | f[11]);
                if (!registerByNumber.TryGetValue(wreg, out Register r))
                    return Exception(function, 2);
                bool above = r.Signed ? (short)v > (short)r.Max : v > r.Max;
                if (above)
                    return Exception(function, 0x21);
                r.Value = v;
                return WithCrc(f[0..8]);
            }
            default:
                return Exception(function, 1);
        }
    }

    private static byte[] Exception(byte function, byte code) => WithCrc(new byte[] { Address, (byte)(function | 0x80), code });

    private static byte[] WithCrc(byte[] body)
    {
        ushort crc = Crc(body, 0, body.Length);
        var frame = new byte[body.Length + 2];
        body.CopyTo(frame, 0);
        frame[^2] = (byte)crc;
        frame[^1] = (byte)(crc >> 8);
        return frame;
    }

    private static bool CrcOk(byte[] data, int offset, int length)
    {
        ushort crc = Crc(data, offset, length - 2);
        return data[offset + length - 2] == (byte)crc && data[offset + length - 1] == (byte)(crc >> 8);
    }

    /// <summary>CRC-16/MODBUS: init 0xFFFF, reflected polynomial 0xA001.</summary>
    private static ushort Crc(byte[] data, int offset, int length)
    {
        ushort crc = 0xFFFF;
        for (int i = offset; i < offset + length; i++)
        {
            crc ^= data[i];
            for (int j = 0; j < 8; j++)
                crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
        }
        return crc;
    }
}
