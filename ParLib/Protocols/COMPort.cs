/*
 * Wraps one shared serial port in static state and runs every operation on it under a single lock
 * object. The port's receive event copies incoming bytes into a concurrent byte queue, and the
 * read methods poll that queue. ReadModBus waits for a CRC-valid or full-length frame, while the
 * ReadJaltadex overloads feed bytes one at a time to a caller-supplied parser. Initilize must
 * build the port before Open, Write or any exchange. A 40 ms delay stopwatch, restarted after each
 * Modbus write and read, spaces consecutive Modbus exchanges.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace ParLib.Protocols
{
    public static class COMPort
    {
        /// <summary>
        /// The single port instance. It is null until Initilize runs, and each successful Initilize
        /// disposes it and replaces it.
        /// </summary>
        private static SerialPort port = null;
        /// <summary>
        /// Every public operation holds this lock. C# locks are reentrant, so methods such as
        /// Reinitilize and WriteReadMemobus can call other locked members on the same thread.
        /// </summary>
        private static readonly object key = new object();
        /// <summary>
        /// SerialDataReceived fills this on the port's event thread without taking the lock, and
        /// the read methods and CleanBuffers drain it or replace it. A reference taken before a
        /// replacement keeps pointing at the old queue.
        /// </summary>
        public static ConcurrentQueue<byte> queue = new ConcurrentQueue<byte>();
        /// <summary>
        /// Measures how long the current read loop has run against readTimeout; StartTimer restarts
        /// it.
        /// </summary>
        private static Stopwatch timer = new Stopwatch();
        private static bool ReadInProgress = false;
        /// <summary>
        /// Running total of bytes moved into the queue since the last ResetByteCounter. It grows
        /// only after a whole batch is read without an exception.
        /// </summary>
        public static int ByteCounter { get; private set; } = 0;
        /// <summary>
        /// Started after a write or a Modbus read. The Modbus methods spin until it shows 40 ms,
        /// and stopping it lets the next exchange start at once.
        /// </summary>
        private static Stopwatch delayTimer = new Stopwatch();
        /// <summary>
        /// Null when no port has been created yet.
        /// </summary>
        public static int? BaudRate
        {
            get
            {
                return port?.BaudRate;
            }
        }

        /// <summary>
        /// Creates a port only while none is open. With an open port this returns false and leaves
        /// the port, timeouts and queue unchanged. The new port starts closed, so Open must follow.
        /// </summary>
        public static bool Initilize(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, int writeTimeout = -1, int readTimeout = 1535, bool DTREnable = false, bool RTSEnable = false)
        {
            lock (key)
            {
                if (!IsOpen)
                { // also implicitly checks that port != null
                    // No port is open at this point, so this only empties the queue and stops the
                    // delay timer.
                    CleanBuffers();
                    port?.Dispose(); // if the port isn't initialized, skip to the assignment
                    port = new SerialPort(portName, baudRate, parity, dataBits, stopBits) { DtrEnable = DTREnable, RtsEnable = RTSEnable, WriteTimeout = writeTimeout };
                    port.DataReceived += SerialDataReceived;
                    // The write timeout also applies to the SerialPort's writes. The read timeout
                    // is only stored here, so ReadModBus and ReadJaltadex rely on this field rather
                    // than on the port's own setting.
                    COMPort.readTimeout = readTimeout;
                    COMPort.writeTimeout = writeTimeout;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Empty string when no port exists.
        /// </summary>
        public static string PortName
        {
            get
            {
                return port?.PortName ?? "";
            }
        }

        /// <summary>
        /// Rebuilds the port as 8 data bits, no parity and one stop bit, keeping the stored
        /// timeouts. Name and baud rate default to the current port's. Returns false if the port is
        /// still open, and a port must already exist when baudRate is null. DTR and RTS come from
        /// the arguments, not from the old port.
        /// </summary>
        public static bool Reinitilize(string portName = null, int? baudRate = null, bool DTREnable = false, bool RTSEnable = false)
        {
            lock (key)
            {
                // Assigning ReadTimeout inside the argument list also pushes the stored
                // readTimeout onto the old port before the value is passed on.
                return Initilize(portName ?? PortName,
                    baudRate ?? port.BaudRate,
                    Parity.None,
                    8,
                    StopBits.One, writeTimeout, ReadTimeout = readTimeout, DTREnable, RTSEnable);
            }
        }

        /// <summary>
        /// Runs the receive handler synchronously, moving whatever the port has already buffered
        /// into the queue. A port must exist.
        /// </summary>
        public static void ForceCallDataRecived()
        {
            SerialDataReceived(null, null);
        }

        /// <summary>
        /// Reads only the byte count reported at entry, so bytes arriving meanwhile wait for the
        /// next event or call. A closed port or a timeout ends the batch quietly: bytes already
        /// queued stay, but ByteCounter is not increased.
        /// </summary>
        private static void SerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var byteCount = port.BytesToRead;

            try
            {
                for (int i = 0; i < byteCount; i++)
                {
                    queue.Enqueue(Convert.ToByte(port.ReadByte()));
                }
                ByteCounter += byteCount;
            }
            catch (InvalidOperationException)
            {
                //port was closed during the operation
            }
            catch (System.IO.IOException)
            {
                //port was closed during the opperation
            }
            catch (TimeoutException)
            {
                //we timed out so don't worry about the rest of the data.
            }
        }

        /// <summary>
        /// Timeout in ms that the read loops actually use; -1 means wait without limit.
        /// </summary>
        private static int readTimeout;
        /// <summary>
        /// The getter reports the port's own value, or 50 when there is no port. The setter does
        /// nothing without a port, so it cannot preset a timeout before Initilize.
        /// </summary>
        public static int ReadTimeout
        {
            get
            {
                int t = -1;
                lock (key)
                {
                    t = port?.ReadTimeout ?? 50;
                }
                return t;
            }
            set
            {
                lock (key)
                {
                    if (port != null)
                    {
                        port.ReadTimeout = value;
                        readTimeout = value;
                    }
                }
            }
        }

        private static int writeTimeout;
        /// <summary>
        /// The getter yields -1 when there is no port, and the setter, like ReadTimeout's, is
        /// ignored until a port exists.
        /// </summary>
        public static int WriteTimeout
        {
            get
            {
                int t = -1;
                lock (key)
                {
                    t = port?.WriteTimeout ?? -1;
                }
                return t;
            }
            set
            {
                lock (key)
                {
                    if (port != null)
                    {
                        port.WriteTimeout = value;
                        writeTimeout = value;
                    }
                }
            }
        }

        /// <summary>
        /// Requires a prior Initilize, because port is dereferenced directly. Returns false with no
        /// side effects if the port is already open.
        /// </summary>
        public static bool Open()
        {
            lock (key)
            {
                if (port.IsOpen)
                {
                    return false;
                }
                // Close removes the receive handler, so a reopened port needs it again.
                port.DataReceived -= SerialDataReceived;
                port.DataReceived += SerialDataReceived;
                port.Open();
                // Right after opening, two zero bytes are written. The thread then sleeps 150 ms
                // still holding the lock, so no exchange can start during that pause.
                byte[] outBuffer = new byte[2];
                port.Write(outBuffer, 0, 2);
                Thread.Sleep(150);
                return true;
            }
        }

        public static bool IsOpen
        {
            get
            {
                lock (key)
                {
                    return port?.IsOpen ?? false;
                }
            }
        }

        /// <summary>
        /// Discards the driver buffers only if the port is open. It always swaps in an empty queue
        /// and stops the delay timer, so the next exchange skips the 40 ms wait.
        /// </summary>
        public static void CleanBuffers()
        {
            lock (key)
            {
                if (IsOpen)
                {
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();
                }
                queue = new ConcurrentQueue<byte>();
                delayTimer.Stop();
            }
        }

        public static void ResetByteCounter()
        {
            lock (key)
            {
                ByteCounter = 0;
            }
        }

        public static bool WriteReadMemobus(byte[] outBuffer, int offset, int count, int expectedResponseLength, out byte[] data)
        {
            bool CRC;
            return WriteReadMemobus(outBuffer, offset, count, expectedResponseLength, out data, out CRC);
        }

        /// <summary>
        /// Holds the lock across the write and the read so no other exchange can interleave.
        /// Example: the write restarts delayTimer, and ReadModBus spins until 40 ms have passed
        /// before its own timeout clock starts. With readTimeout 1535 a reply can therefore take
        /// about 1575 ms in all. A write to a closed port leaves data null and CRC false.
        /// </summary>
        public static bool WriteReadMemobus(byte[] outBuffer, int offset, int count, int expectedResponseLength, out byte[] data, out bool CRC)
        {
            //lock communications so nothing gets in the way
            lock (key)
            {
                Stopwatch stopWatch = new Stopwatch();
                try
                {
                    data = null;
                    // Spins rather than sleeps until at least 40 ms have passed since the last
                    // write or read, unless the delay timer was stopped.
                    while (delayTimer.IsRunning && delayTimer.ElapsedMilliseconds < 40) { }
                    ReadInProgress = true;
                    //start timer
                    stopWatch.Start();
                    bool success = Write(outBuffer, offset, count);
                    if (success)
                    {
                        delayTimer.Restart();
                        return ReadModBus(expectedResponseLength, out data, out CRC);
                    }
                    CRC = false;
                    return false;
                }
                finally
                {
                    ReadInProgress = false;
                }
            }
        }

        public static void StopDelayTimer()
        {
            lock (key)
            {
                delayTimer.Stop();
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the port is closed. Write errors and the write
        /// timeout come from SerialPort.Write.
        /// </summary>
        public static bool Write(byte[] outBuffer, int offset, int count)
        {
            lock (key)
            {
                if (IsOpen)
                {
                    port.Write(outBuffer, offset, count);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Detaches the handler before discarding so no late event refills the queue, then waits
        /// 100 ms before closing. Does nothing if the port is not open.
        /// </summary>
        public static void Close()
        {
            lock (key)
            {
                if (IsOpen)
                {
                    port.DataReceived -= SerialDataReceived;
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();
                    Thread.Sleep(100);
                    port.Close();
                }
            }
        }

        /// <summary>
        /// Order matters here. port.Close must come before Initilize, because Initilize rebuilds
        /// only a port that is not open. The rebuilt port keeps the stored timeouts, but DTR and
        /// RTS go back to false. Open then reattaches the handler and sends its two-byte startup
        /// write at the new rate.
        /// </summary>
        public static void SetIxbezaDriveBaudRate()
        {
            lock (key)
            {
                if (IsOpen)
                {
                    //set the baud rate from the default 9600 to 115.2K 
                    byte[] data = { 0x01, 0x72, 0x00, 0x08, 0xA0, 0x05 };
                    port.Write(data, 0, data.Length);
                    port.Close();
                    Initilize(port.PortName, 115200, Parity.None, 8, StopBits.One, writeTimeout: writeTimeout, readTimeout: readTimeout);
                    Open();
                }
            }
        }

        private static void StartTimer()
        {
            timer.Restart();
        }

        public static bool ReadModBus(int expectedResponseLength, out byte[] data)
        {
            bool CRC;
            return ReadModBus(expectedResponseLength, out data, out CRC);
        }

        /// <summary>
        /// The loop ends on whichever comes first: a frame of at least 5 bytes whose CRC checks,
        /// expectedResponseLength queued bytes, or readTimeout elapsed. Example with expected 8: a
        /// 5-byte reply with a valid CRC ends early and returns true. A full 8-byte reply with a
        /// bad CRC returns false along with the bytes. Running out of time with no valid CRC throws
        /// TimeoutException.
        /// </summary>
        public static bool ReadModBus(int expectedResponseLength, out byte[] data, out bool CRC)
        {
            lock (key)
            {
                try
                {
                    CRC = false;
                    //Ensure that delay tiemr is done
                    while (delayTimer.IsRunning && delayTimer.ElapsedMilliseconds < 40) { }

                    //start counting timeouts
                    StartTimer();
                    //loop while no timeout has happened, and we don't have all of the data
                    while (((readTimeout == -1) || timer.ElapsedMilliseconds < readTimeout) && (!CRC && queue.Count < expectedResponseLength))
                    {
                        if (queue.Count >= 5)
                            CRC = CheckCRC(queue.ToArray());
                    };
                    timer.Stop();
                    // One last check catches bytes that arrived between the final loop test and
                    // the exit.
                    if (!CRC && queue.Count >= 5)
                        CRC = CheckCRC(queue.ToArray());
                    //report a timeout
                    if (!CRC && readTimeout != -1 && timer.ElapsedMilliseconds >= readTimeout)
                    {
                        data = null;
                        throw new TimeoutException("No Response from drive");
                    }

                    //return the data and clean out the buffers
                    data = queue.ToArray();
                    queue = new ConcurrentQueue<byte>();
                    return CRC && data[1] != 0xe7;
                }
                finally
                {
                    // Runs even after a timeout exception, so the next Modbus exchange still waits
                    // out its 40 ms gap.
                    delayTimer.Restart();
                }
            }
        }

        /// <summary>
        /// Same write-then-read under one lock as WriteReadMemobus, but with no 40 ms gap before or
        /// after.
        /// </summary>
        public static bool WriteReadJaltadex(Protocols.UploadDownload.Messages.UploadDownloadMessage outMsg, Protocols.UploadDownload.UploadDownload parser, out Protocols.UploadDownload.Messages.UploadDownloadMessage msg)
        {
            //lock communications so nothing gets in the way
            lock (key)
            {
                try
                {
                    ReadInProgress = true;

                    if (Write(outMsg.Data, 0, outMsg.Data.Length))
                    {
                        return ReadJaltadex(parser, out msg);
                    }
                    msg = null;
                    return false;
                }
                finally
                {
                    ReadInProgress = false;
                }
            }
        }

        /// <summary>
        /// Hands bytes to the parser one at a time until process returns a message or readTimeout
        /// elapses, counted from entry. A timeout returns false instead of throwing, and bytes
        /// after the message stay queued for the next read.
        /// </summary>
        public static bool ReadJaltadex(Protocols.UploadDownload.UploadDownload parser, out Protocols.UploadDownload.Messages.UploadDownloadMessage msg)
        {
            msg = null;
            lock (key)
            {
                StartTimer();
                while (msg == null && (readTimeout == -1 || timer.ElapsedMilliseconds < readTimeout))
                {
                    if (queue.TryDequeue(out byte b))
                    {
                        msg = parser.process(b);
                    }
                };
                return msg != null;
            }
        }

        /// <summary>
        /// Same as the UploadDownload overload, for the firmware message and parser types.
        /// </summary>
        public static bool WriteReadJaltadex(Firmware.Messages.FirmwareMessage outMsg, Firmware.Firmware parser, out Firmware.Messages.FirmwareMessage msg)
        {
            //lock communications so nothing gets in the way
            lock (key)
            {
                if (Write(outMsg.Data, 0, outMsg.Data.Length))
                {
                    return ReadJaltadex(parser, out msg);
                }
                msg = null;
                return false;
            }
        }

        public static bool ReadJaltadex(Firmware.Firmware parser, out Firmware.Messages.FirmwareMessage msg)
        {
            msg = null;
            lock (key)
            {
                StartTimer();
                while (msg == null && (readTimeout == -1 || timer.ElapsedMilliseconds < readTimeout))
                {
                    if (queue.TryDequeue(out byte b))
                    {
                        msg = parser.process(b);
                    }
                };
                return msg != null;
            }
        }

        /// <summary>
        /// Computes the Modbus CRC-16 (start 0xFFFF, reflected polynomial 0xA001) over all but the
        /// last two bytes. Those two bytes hold the expected CRC, low byte first. Callers pass at
        /// least 5 bytes. For example, a computed CRC of 0x1234 matches only a frame ending 0x34,
        /// 0x12.
        /// </summary>
        private static bool CheckCRC(byte[] data)
        {
            // initialization of the CRC to hex ffff normaly
            ulong CRC = 0xffff;
            byte[] getCRC;
            for (int i = 0; i < data.Length - 2; i++)
            {
                byte temp = data[i];
                CRC = CRC ^ temp;
                for (int j = 0; j < 8; j++)
                {
                    if ((CRC & 0x0001) == 0x0001)
                    {
                        CRC = (CRC >> 1) ^ 0xA001;
                    }
                    else
                    {
                        CRC >>= 1;
                    }
                }
            }
            // On little-endian hardware, index 0 is the low byte and index 1 the high byte of the
            // 16-bit CRC.
            getCRC = BitConverter.GetBytes(CRC);
            if (getCRC[0] != data[data.Length - 2] || getCRC[1] != data[data.Length - 1])
                return false;
            return true;
        }
    }
}
