/*
 * Uploads a firmware file, read line by line, to a Quattro or Hpv900S2 drive over the COMPort link
 * on a background thread, driven by a state machine in Upload_DoWork. After a reset and a ping,
 * the drive's sectors are erased one message at a time. Then each line of the source is sent as a
 * HexMessage, checked against the drive's echo and burned, until the file ends and a completion
 * message is sent. All progress counters live in one UploadProgress object, passed as user state
 * on every step. A missing or unexpected reply ends the loop and, unless the work was cancelled,
 * raises TimeoutException.
 */
using ParLib.Drives;
using ParLib.Items;
using ParLib.Protocols;
using ParLib.Protocols.Firmware;
using ParLib.Protocols.Firmware.Messages;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;

#pragma warning disable 0168

namespace ParLib.Workers
{
    public class UploadFirmwareWorker : BackgroundWorker
    {
        /// <summary>
        /// The same instance is reported on every step and updated in place, so a listener sees the
        /// current counts and must copy them if it keeps them.
        /// </summary>
        public class UploadProgress
        {
            public long SectorCount { get; set; }
            public long TotalSectorCount { get; set; }
            public long RecordCount { get; set; }
            public long TotalRecordCount { get; set; }
            public long ByteCount { get; set; }

            public UploadProgress() { }
        }

        private enum UploadState
        {
            RESET,
            PING,
            ERASE,
            LOAD,
            COMPLETE
        }

        public long Timeout { get; set; }
        private Drive _Drive;

        public Drive Drive
        {
            get { return _Drive; }
            protected set { _Drive = value; }
        }

        public string Source { get; set; }

        /// <summary>
        /// _totalBytes and _queue are filled only by Port_DataReceived. Upload_DoWork resets
        /// _totalBytes, but it reads its replies through COMPort.
        /// </summary>
        private long _totalBytes;
        private volatile bool _running;
        private UploadProgress _progress;
        private ConcurrentQueue<byte> _queue;

        public bool AutoCloseSerialPort { get; set; }

        public UploadFirmwareWorker(Drive drive, string source) : this(drive, source, -1)
        {
        }

        public UploadFirmwareWorker(Drive drive, string source, long timeout, bool autoClosePort) : this(drive, source, timeout)
        {
            AutoCloseSerialPort = autoClosePort;
        }

        public UploadFirmwareWorker(Drive drive, string source, long timeout)
        {
            Timeout = timeout;
            Drive = drive;
            Source = source;
            _queue = new ConcurrentQueue<byte>();
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            DoWork += Upload_DoWork;
        }

        public static string ByteArrayToString(byte[] ba)
        {
            return ByteArrayToString(ba, 0, ba.Length);
        }

        /// <summary>
        /// Formats len bytes starting at offset as two lowercase hex digits, each followed by a
        /// space, so {0x0A, 0xFF} gives "0a ff " with a trailing space.
        /// </summary>
        public static string ByteArrayToString(byte[] ba, int offset, int len)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 3);
            for (int i = 0; i < len; i++)
                hex.AppendFormat("{0:x2} ", ba[offset + i]);
            return hex.ToString();
        }

        /// <summary>
        /// Reads at most 256 bytes per event. An IOException leaves the count at zero, so nothing
        /// is queued; otherwise the bytes are enqueued in arrival order.
        /// </summary>
        private void Port_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            var port = sender as System.IO.Ports.SerialPort;
            var bytes = new byte[256];
            int c = 0;
            try
            {
                c = port.Read(bytes, 0, bytes.Length);
            }
            catch (IOException ex)
            {
            }
           _totalBytes += c;
            for (int i = 0; i < c; i++)
            {
                _queue.Enqueue(bytes[i]);
            }
        }

        public void Transmit(System.IO.Ports.SerialPort port, FirmwareMessage msg)
        {
            port.Write(msg.Data, 0, msg.Data.Length);
        }

        /// <summary>
        /// Compares only the first len bytes. If either array is shorter than len it throws
        /// InvalidDataException, and a len of 0 returns true.
        /// </summary>
        public static bool ArraysEqual(byte[] first, byte[] second, int len)
        {
            if (first.Length < len)
            {
                throw new InvalidDataException(string.Format("First array length less than {0}", len));
            }
            if (second.Length < len)
            {
                throw new InvalidDataException(string.Format("Second array length less than {0}", len));
            }
            bool equals = true;
            for (int c = 0; c < len; c++)
            {
                if (first[c] != second[c])
                {
                    equals = false;
                    break;
                }
            }
            return equals;
        }

        /// <summary>
        /// Counts lines as ReadLine sees them, so a last line without a newline still counts and an
        /// empty file gives 0. This reads the whole file once before the upload reads it again.
        /// </summary>
        public static int CountLines(string source)
        {
            int count = 0;
            using (var reader = new StreamReader(source))
            { while (reader.ReadLine() != null) count++; reader.Close();}
            return count;
        }

        public void Upload_DoWork(object sender, DoWorkEventArgs e)
        {
            var sw = new Stopwatch();
            UploadState state = UploadState.RESET;
            var iResponse = new Firmware();
            FirmwareMessage oMessage = null;
            FirmwareMessage iMessage = null;
            int sectorCount = 0;
            int maxSector = 0;

            // Sets the number of sectors to erase: 8 for a Quattro, 2 for an Hpv900S2. Any other
            // drive throws before the port is touched.
            if (Drive is Quattro)
            {
                maxSector = 8;
            }
            else if (Drive is Hpv900S2)
            {
                maxSector = 2;
            }
            else
            {
                throw new InvalidOperationException("Drive does not support firmware upload");
            }

            _running = true;
            _totalBytes = 0;
            // TotalRecordCount is the file's line count, which matches the one record sent per
            // line in the load phase.
            _progress = new UploadProgress()
            {
                ByteCount = 0,
                RecordCount = 0,
                TotalSectorCount = maxSector,
                TotalRecordCount = CountLines(Source)
            };
            ReportProgress(0, _progress);
            using (StreamReader f = new StreamReader(Source))
            {
                COMPort.ReadTimeout = 2000;
                COMPort.CleanBuffers();
                // The reset is sent before the loop. If it fails the loop never runs, state stays
                // RESET, and the method ends with TimeoutException.
                if (!COMPort.WriteReadJaltadex(new ResetMessage(), iResponse, out iMessage))
                {
                    _running = false;
                }
                while (_running)
                {
                    if (CancellationPending == true)
                    {
                        e.Cancel = true;
                        _running = false;
                        break;
                    }

                    switch (state)
                    {
                        case UploadState.RESET:
                            {
                                // A failed ping still moves the state to PING, but the cleared
                                // flag ends the loop at the next test, so no erase is sent.
                                if (!COMPort.WriteReadJaltadex(new PingMessage(), iResponse, out iMessage))
                                {
                                    _running = false;
                                }
                                state = UploadState.PING;
                                break;
                            }
                        case UploadState.PING:
                            {
                                // Erase replies are not checked. The timeout stays at -1 for every
                                // erase and is set back to 2000 only once loading begins.
                                COMPort.ReadTimeout = -1;
                                COMPort.WriteReadJaltadex(new EraseMessage((byte)sectorCount), iResponse, out iMessage);
                                sectorCount++;
                                _progress.SectorCount++;
                                state = UploadState.ERASE;
                                break;
                            }
                            
                        case UploadState.ERASE:
                            {
                                // Sector numbers run from 0 to maxSector - 1. For a Quattro, PING
                                // erases sector 0 and this branch erases 1 to 7; when sectorCount
                                // reaches 8, Load is sent. The Load reply, left in iMessage, is
                                // what the LOAD step tests first.
                                if (sectorCount >= maxSector)
                                {
                                    COMPort.WriteReadJaltadex(new LoadMessage(), iResponse, out iMessage);
                                    COMPort.ReadTimeout = 2000;
                                    state = UploadState.LOAD;
                                }
                                else
                                {
                                    COMPort.WriteReadJaltadex(new EraseMessage((byte)sectorCount), iResponse, out iMessage);
                                    sectorCount++;
                                    _progress.SectorCount++;
                                }
                                break;
                            }
                            
                        case UploadState.LOAD:
                            // A new line is sent only after the drive has acknowledged a load or
                            // burn; a line is burned only after the drive echoes back the same
                            // bytes that were sent. Any other reply ends the upload.
                            if (iMessage is BurnMessage || iMessage is LoadMessage)
                            {
                                // Each line becomes one HexMessage of its ASCII bytes. ByteCount
                                // adds the line's character count without its line ending, and
                                // RecordCount adds one.
                                string l = f.ReadLine();
                                oMessage = new HexMessage(System.Text.Encoding.ASCII.GetBytes(l));
                                if (!COMPort.WriteReadJaltadex(oMessage, iResponse, out iMessage))
                                {
                                    _running = false;
                                }
                                _progress.ByteCount += l.Length;
                                _progress.RecordCount++;
                            }
                            else if ((iMessage is HexMessage) && (oMessage != null) && (iMessage.Data.Length == oMessage.Data.Length) && (ArraysEqual(iMessage.Data, oMessage.Data, iMessage.Data.Length)))
                            {
                                // A matching echo of the last line sends Complete instead of Burn,
                                // and COMPLETE then stops the loop on the next pass.
                                if (f.EndOfStream)
                                {
                                    if (!COMPort.WriteReadJaltadex(new CompleteMessage(), iResponse, out iMessage))
                                    {
                                        _running = false;
                                    }
                                    state = UploadState.COMPLETE;
                                }
                                else
                                {
                                    if (!COMPort.WriteReadJaltadex(new BurnMessage(), iResponse, out iMessage))
                                    {
                                        _running = false;
                                    }
                                }
                            }
                            else
                            {
                                _running = false;
                            }
                            break;
                        case UploadState.COMPLETE:
                            _running = false;
                            break;

                        default:
                            break;
                    }
                    // The percentage is always 0; listeners read the counters from the user state
                    // instead.
                    ReportProgress(0, _progress);
                    sw.Restart();
                }
            }
            // This runs on every exit from the loop, whether normal, failed or cancelled, and
            // leaves the port's read timeout at 135.
            COMPort.ReadTimeout = 135;
            // A drive that stopped answering, or answered out of turn, ends the loop before COMPLETE:
            // that is an error.
            if (state != UploadState.COMPLETE && !e.Cancel)
            {
                throw new TimeoutException("No valid response from the drive");
            }
        }
    }
}
