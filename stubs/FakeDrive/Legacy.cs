// Stand-in for a legacy drive's (HPV600, HPV900 S1/S2, Quattro) upload/download side: its 12-byte
// identity and parameter records, loaded from a .par file (the same bytes a drive sends), served in
// the frame 02 id status error lenHi lenLo payload checksum (8-bit sum of all bytes = 0).
namespace FakeDrive;

public partial class FakeDrive
{
    private const byte PcHandshake = 0x01, PcDownloadStart = 0x02, PcNextItemSend = 0x03, PcNextItemResend = 0x04,
        PcDownloadContinue = 0x05, PcStoreItem = 0x06, PcSaveToFlash = 0x07, DriveFaultNoNextItem = 0x8F;

    private byte[] identity = new byte[12];
    private readonly List<byte[]> records = new List<byte[]>();
    private int nextRecord;
    private byte[] lastReply;

    /// <summary>The drive's identity: 12 ASCII bytes, e.g. "A428-0112345".</summary>
    public string Identity => System.Text.Encoding.ASCII.GetString(identity);
    /// <summary>Parameter records (menu, submenu, item, type, body), as in a .par file.</summary>
    public IReadOnlyList<byte[]> Records => records;
    /// <summary>How many times the PC asked to save to flash.</summary>
    public int FlashSaves { get; private set; }

    private void LoadIdentity(string file)
    {
        byte[] bytes = File.ReadAllBytes(file);
        Array.Copy(bytes, identity, 12);
    }

    private void LoadPar(string file)
    {
        byte[] b = File.ReadAllBytes(file);
        Array.Copy(b, identity, 12);
        int pos = 12;
        while (pos + 4 <= b.Length - 2)
        {
            int type = b[pos + 3];
            int body = pos + 4;
            int length;
            switch (type)
            {
                case 48: length = 66; break;
                case 49: length = 36; break;
                case 51:
                case 52: length = 20; break;
                case 50: length = 22 + 18 * ListCount(b[body + 4], b[body + 5]); break;
                default: length = -1; break; // a comment: the rest of the file is no record
            }
            if (length < 0 || body + length > b.Length)
                break;
            records.Add(b[pos..(body + length)]);
            pos = body + length;
        }
    }

    /// <summary>Positions in one list record: a 16-bit count, or on an HPV900 S2 part and total.</summary>
    private int ListCount(byte hi, byte lo)
    {
        if (Kind != "hpv900s2")
            return (short)(hi << 8 | lo);
        int rest = lo % 4 == 0 ? 4 : lo % 4;
        return hi == 0 ? (lo > 4 ? 4 : rest) : hi == 1 ? 4 : rest;
    }

    /// <summary>The value of the record menu/submenu/item (the first one if a list is split).</summary>
    public int? RecordValue(int menu, int submenu, int item)
    {
        lock (sync)
        {
            byte[] r = records.FirstOrDefault(x => x[0] == menu && x[1] == submenu && x[2] == item);
            if (r == null)
                return null;
            return r[3] == 49 ? BitConverter.ToInt32(r, 4) : r[4] << 24 | r[5] << 16 | r[6] << 8 | r[7];
        }
    }

    private byte[] AnswerLegacy(byte[] chunk)
    {
        int i = 0;
        int n = 0;
        for (; i + 7 <= chunk.Length; i++)
        {
            n = chunk[i + 4] << 8 | chunk[i + 5];
            if (chunk[i] == 0x02 && i + 7 + n <= chunk.Length && Sum(chunk, i, 7 + n) == 0)
                break;
        }
        if (i + 7 > chunk.Length)
            return null;
        byte id = chunk[i + 1];
        byte[] payload = chunk[(i + 6)..(i + 6 + n)];

        switch (id)
        {
            case PcHandshake:
                nextRecord = 0;
                return Frame(PcHandshake, 0, new byte[0]);
            case PcDownloadStart:
                nextRecord = 0;
                return Frame(PcDownloadStart, 0, identity);
            case PcNextItemSend:
            case PcDownloadContinue:
                if (nextRecord >= records.Count)
                    lastReply = Frame(DriveFaultNoNextItem, 0, new byte[0]);
                else
                {
                    byte[] r = records[nextRecord++];
                    // HPV900 S2: the middle and last parts of a split list follow as continuations.
                    bool continuation = Kind == "hpv900s2" && r[3] == 50 && (r[8] == 1 || r[8] == 2);
                    lastReply = Frame(continuation ? PcDownloadContinue : PcNextItemSend, 0, r);
                }
                return lastReply;
            case PcNextItemResend:
                return lastReply ?? Frame(DriveFaultNoNextItem, 0, new byte[0]);
            case PcStoreItem:
            {
                if (payload.Length < 8)
                    return Frame(PcStoreItem, 1, new byte[0]);
                int value = payload[4] << 24 | payload[5] << 16 | payload[6] << 8 | payload[7];
                bool found = false;
                foreach (byte[] r in records.Where(x => x[0] == payload[0] && x[1] == payload[1] && x[2] == payload[2] && x[3] == payload[3]))
                {
                    // The value is stored as the drive sends it back: little-endian in a logic
                    // record (type 49), big-endian elsewhere.
                    byte[] v = { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
                    if (r[3] == 49)
                        Array.Reverse(v);
                    v.CopyTo(r, 4);
                    found = true;
                }
                return Frame(PcStoreItem, (byte)(found ? 0 : 1), new byte[0]);
            }
            case PcSaveToFlash:
                FlashSaves++;
                return Frame(PcSaveToFlash, 0, new byte[0]);
            default:
                return null;
        }
    }

    private static byte[] Frame(byte id, byte error, byte[] payload)
    {
        var f = new byte[7 + payload.Length];
        f[0] = 0x02;
        f[1] = id;
        f[3] = error;
        f[4] = (byte)(payload.Length >> 8);
        f[5] = (byte)payload.Length;
        payload.CopyTo(f, 6);
        f[^1] = (byte)-Sum(f, 0, f.Length - 1);
        return f;
    }

    private static byte Sum(byte[] data, int offset, int length)
    {
        int s = 0;
        for (int k = offset; k < offset + length; k++)
            s += data[k];
        return (byte)s;
    }
}
