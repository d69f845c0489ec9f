/*
 * Detects which drive model sits on a serial port by probing it at a series of baud rates.
 * getDriveType only attaches a DoWork handler, so the caller must start the worker afterwards. The
 * handler holds a static lock for the whole probe, so only one detection uses COMPort at a time.
 * For each rate it opens the port through OpenPort, tries the detector mapped to that rate, and
 * then falls back to a MemoBus version read. It finally reports the type and version through the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ParLib.Protocols;
using ParLib.Protocols.UploadDownload.Messages.MemoBus;
using System.IO.Ports;
using ParLib.Workers;
using System.ComponentModel;

namespace ParLib.Drives
{
    public class DriveGuesser : BackgroundWorker
    {
        /// <summary>
        /// The lock is shared by every instance, so probes started from separate guessers run one
        /// after another.
        /// </summary>
        private static readonly object locker = new object();
        private static int threadCount = 2;

        /// <summary>
        /// Opens COMPort on its own thread because Open can block for a long time. Returns true on
        /// success. An access denial sets COMPortBusy, while an IO error just returns false.
        /// </summary>
        private bool OpenPort(out bool COMPortBusy)
        {
            ManualResetEvent waiter = new ManualResetEvent(false);
            ManualResetEvent longWaiter = new ManualResetEvent(false);
            bool success = false;
            bool UnauthorizedAccess = false;
            Thread BlockingOpen = new Thread(new ThreadStart(() =>
            {
                try
                {
                    COMPort.Open();
                    success = true;
                }
                catch (System.IO.IOException) { }
                catch (System.UnauthorizedAccessException)
                {
                    UnauthorizedAccess = true;
                    waiter.Set();
                    longWaiter.Set();
                }
                // Reached on every path that Open takes, including after an access denial, so both
                // waits end once Open returns or throws an IO error.
                waiter.Set();
                longWaiter.Set();
            }));
            BlockingOpen.Start();
            // After five seconds without a result, it shows a notice on a separate thread so the
            // box does not block. It then waits with no limit for the open attempt to finish.
            if (!waiter.WaitOne(5000))
            {
                Thread showMessageBox = new Thread(new ThreadStart(() =>
                {
                    System.Windows.MessageBox.Show("It can take about a minute to connect to some drives after plugging in the data cable.", "Connecting to drive", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }));
                showMessageBox.Start();
                longWaiter.WaitOne();
            }
            COMPortBusy = UnauthorizedAccess;
            return success;
        }

        /// <summary>
        /// Returns false without queuing anything if the port is already open. Otherwise it returns
        /// true as soon as the handler is attached, before any probing has run. The callback is
        /// invoked on the worker thread while the lock is held.
        /// </summary>
        public bool getDriveType(string portName, Action<EDriveType, string> determined)
        {
            if (COMPort.IsOpen)
                return false;

            this.DoWork += (s, e) =>
            {
                Interlocked.Increment(ref threadCount);
                lock (locker)
                {
                    // Read before Initilize so that the rate set before this probe is tried first.
                    int? startingBaudRate = COMPort.BaudRate;
                    COMPort.Initilize(portName, baudRate: 115200, parity: Parity.None, dataBits: 8, stopBits: StopBits.One, readTimeout: 50, writeTimeout: 535);
                    Tuple<bool, EDriveType, string> result = Tuple.Create(false, EDriveType.NONE, "");
                    bool COMPortBusy = false;
                    try
                    {
                        // Only these three rates have a dedicated detector. Any rate can still
                        // fall back to the Ixbeza read below.
                        Dictionary<int, connectToJaltadexPort> functionsToCallDependingOnBaudRate = new Dictionary<int, connectToJaltadexPort>()
                        {
                            {115200, getHpvInProgrammingMode},
                            {57600, getQuattroInProgrammingMode},
                            {19200, getLegacyVersionWith192Baud}
                        };
                        int[] possibleBaudRates = { 9600, 57600, 19200, 115200, 1200, 2400, 4800, 38400 };
                        List<int> toTry = new List<int>();
                        // Builds the try order: the starting rate first, then the listed rates
                        // without repeating it. From 19200 the order is 19200, 9600, 57600,
                        // 115200, 1200, 2400, 4800, 38400.
                        if (startingBaudRate != null)
                            toTry.Add((int)startingBaudRate);
                        foreach (int possibleBaudRate in possibleBaudRates)
                        {
                            if (possibleBaudRate != startingBaudRate)
                                toTry.Add(possibleBaudRate);
                        }
                        foreach (int baudRate in toTry)
                        {
                            // Each attempt closes the port and reapplies the rate and a 535 ms
                            // read timeout before reopening.
                            COMPort.Close();
                            COMPort.ReadTimeout = 535;
                            COMPort.Reinitilize(baudRate: baudRate);
                            bool COMPortBusy1 = false;
                            if (!OpenPort(out COMPortBusy1))
                            {
                                // A busy port ends the whole search and is reported as a
                                // communication error. Any other open failure moves on to the next
                                // rate.
                                if (COMPortBusy1)
                                {
                                    COMPortBusy = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            if (functionsToCallDependingOnBaudRate.ContainsKey(baudRate))
                            {
                                result = functionsToCallDependingOnBaudRate[baudRate]();
                                // A failed detector may have changed port settings (the 19200 one
                                // reinitialises the port), so the port is reset and reopened
                                // before the Ixbeza read.
                                if (result?.Item1 != true)
                                {
                                    COMPort.Close();
                                    COMPort.Reinitilize();
                                    bool otherCOMPortBusy = false;
                                    if (!OpenPort(out otherCOMPortBusy))
                                    {
                                        if (otherCOMPortBusy)
                                        {
                                            COMPortBusy = true;
                                            break;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                            // The Ixbeza read runs whenever no detector succeeded. It returns null
                            // if the port cannot be opened.
                            if (result?.Item1 != true)
                            {
                                result = getIxbezaVersion();
                                if (result?.Item1 == true && baudRate != 115200)
                                {
                                    COMPort.SetIxbezaDriveBaudRate();
                                }
                            }
                            // result keeps the tuple of the last attempt, so a search with no
                            // match ends with the last rate's false result, or with null.
                            if (result?.Item1 == true)
                                break;
                        }
                    }
                    catch (UnknownDriveException) { }
                    // An UnknownDriveException arrives here with the result held so far. number is
                    // local and starts at 1, so whichever branch runs swaps it to 2 and the
                    // callback fires exactly once.
                    int number = 1;
                    if (COMPortBusy)
                    {
                        Interlocked.CompareExchange(ref number, 2, 1);
                        if (number == 2)
                        {
                            determined(EDriveType.COMM_ERROR, "");
                        }
                    }
                    else if (result != null)
                    {
                        // A non-null result is reported with its type and version even when its
                        // success flag is false.
                        Interlocked.CompareExchange(ref number, 2, 1);
                        if (number == 2)
                        {
                            determined(result.Item2, result.Item3);
                        }
                    }
                    else
                    {
                        // A null result comes from an Ixbeza read whose port would not open, and
                        // it is reported as a communication error.
                        Interlocked.CompareExchange(ref number, 2, 1);
                        if (number == 2)
                        {
                            determined(EDriveType.COMM_ERROR, "");
                        }
                    }
                    // Buffers are cleaned while the lock is still held, before the next queued
                    // probe can use the port.
                    COMPort.CleanBuffers();
                }
                Interlocked.Decrement(ref threadCount);
            };
            return true;
        }

        /// <summary>
        /// Signature of the per-rate detectors: a success flag, the detected type and the version
        /// text.
        /// </summary>
        private delegate Tuple<bool, EDriveType, string> connectToJaltadexPort();

        /// <summary>
        /// Runs firmware detection and blocks until its completion handler fires. It succeeds only
        /// for Hpv600, Hpv900S1 or Hpv900S2, reported as HPV_IN_PROGRAMMING_MODE. A drive of
        /// another model still passes its version back, with a false flag.
        /// </summary>
        private Tuple<bool, EDriveType, string> getHpvInProgrammingMode()
        {
            ManualResetEvent waiter = new ManualResetEvent(false);
            DetectFirmwareWorker fw = new DetectFirmwareWorker();
            EDriveType driveType = EDriveType.NONE;
            string version = "";
            bool isThisType = true;
            fw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                if (fw.Drive != null)
                {
                    Type drive = fw.Drive.GetType();
                    if (drive == typeof(Hpv600) ||
                    drive == typeof(Hpv900S1) ||
                    drive == typeof(Hpv900S2))
                    {
                        driveType = EDriveType.HPV_IN_PROGRAMMING_MODE;
                    }
                    else
                    {
                        isThisType = false;
                    }
                }
                else
                {
                    isThisType = false;
                }
                if (fw.Drive != null)
                    version = fw.Drive.Version;
                waiter.Set();
            };
            fw.RunWorkerAsync();
            waiter.WaitOne();
            return Tuple.Create(isThisType, driveType, version);
        }

        /// <summary>
        /// Works like the HPV detector but with a 200 ms timeout, and accepts only a Quattro. A
        /// null drive fails the is check.
        /// </summary>
        private Tuple<bool, EDriveType, string> getQuattroInProgrammingMode()
        {
            ManualResetEvent waiter = new ManualResetEvent(false);
            DetectFirmwareWorker fw = new DetectFirmwareWorker(timeout: 200);
            EDriveType driveType = EDriveType.NONE;
            string version = "";
            bool isThisType = true;
            fw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                if(fw.Drive is Quattro)
                {
                    driveType = EDriveType.QUATTRO_IN_PROGRAMMING_MODE;
                }
                else
                {
                    isThisType = false;
                }
                if (fw.Drive != null)
                    version = fw.Drive.Version;
                waiter.Set();
            };
            fw.RunWorkerAsync();
            waiter.WaitOne();
            return Tuple.Create(isThisType, driveType, version);
        }

        /// <summary>
        /// Reopens at 19200 with the two extra flags before the legacy download. A failed open
        /// returns failure without reporting busy, so the search continues.
        /// </summary>
        private Tuple<bool, EDriveType, string> getLegacyVersionWith192Baud()
        {
            COMPort.Close();
            COMPort.Reinitilize(null, 19200, true, true);
            bool COMPortBusy = false;
            if (!OpenPort(out COMPortBusy))
            {
                return Tuple.Create(false, EDriveType.NONE, "");
            }
            return getLegacyVersion();
        }

        /// <summary>
        /// Runs a short download and maps Quattro, Hpv600, Hpv900S1 and Hpv900S2 to their plain
        /// drive types. Any other drive, or a null one, returns false with NONE.
        /// </summary>
        private Tuple<bool, EDriveType, string> getLegacyVersion()
        {
            ManualResetEvent waiter = new ManualResetEvent(false);
            // Detection needs only the drive's identity, not its parameters.
            DownloadWorker dw = new DownloadWorker(timeout: 200, justDriveInfo: true);
            bool isThisType = true;
            EDriveType driveType = EDriveType.NONE;
            string version = "";
            dw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                if(dw.Drive is Quattro)
                {
                    driveType = EDriveType.QUATTRO;
                }
                else if(dw.Drive is Hpv600)
                {
                    driveType = EDriveType.HPV600;
                }
                else if(dw.Drive is Hpv900S1)
                {
                    driveType = EDriveType.HPV900S1;
                }
                else if (dw.Drive is Hpv900S2)
                {
                    driveType = EDriveType.HPV900S2;
                }
                else
                {
                    isThisType = false;
                }
                if (dw.Drive != null)
                    version = dw.Drive.Version;
                waiter.Set();
            };
            dw.RunWorkerAsync();
            waiter.WaitOne();
            return Tuple.Create(isThisType, driveType, version);
        }

        /// <summary>
        /// Returns null only when the port is closed and cannot be opened. Otherwise it returns a
        /// tuple whose flag is false after a timeout or an unexpected error reply.
        /// </summary>
        private Tuple<bool, EDriveType, string> getIxbezaVersion()
        {
            bool COMPortBusy;
            if (!COMPort.IsOpen)
            {
                if (!OpenPort(out COMPortBusy))
                {
                    return null;
                }
            }
            ReadValueParam versionMessage = new ReadValueParam(77, 1);
            MemoBusDownloadWorker worker = new MemoBusDownloadWorker(535);
            EDriveType driveType = EDriveType.NONE;
            bool isIxbeza = true;
            string versionString = "";
            try
            {
                worker.TransmitReceiveSingle(versionMessage, receivedData =>
                {
                    // Bytes 6 and 7 of the reply form a big-endian number, reversed on
                    // little-endian hosts before conversion. For example, bytes 0x27, 0x10 give
                    // 10000.
                    byte[] data = new byte[] { receivedData[6], receivedData[7] };
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(data);
                    UInt16 versionNumber = BitConverter.ToUInt16(data, 0);
                    // 10000 to 19999 means M1000, and 20000 and up means HPV1000. The subversion
                    // is appended when it is read, so 10500 with subversion 3 becomes "10500_3".
                    if (versionNumber >= 10000)
                    {
                        if (versionNumber >= 10000 && versionNumber < 20000)
                        {
                            driveType = EDriveType.M1000;
                            versionString = versionNumber.ToString();
                        }
                        else if (versionNumber >= 20000)
                        {
                            driveType = EDriveType.HPV1000;
                            versionString = versionNumber.ToString();
                        }

                        int? secondaryVersion = getIxbezaSubversion();
                        if (secondaryVersion != null)
                        {
                            versionString += string.Format("_{0}", secondaryVersion);
                        }
                    }
                    else
                    {
                        // Below 10000, a message shows code 1 when the reply equals the request
                        // byte for byte, and code 2 otherwise. isIxbeza stays true and the type
                        // stays NONE, so the caller stops searching.
                        var integrityCheck = (Func<bool>)(() =>
                        {
                            if (receivedData.Length == versionMessage.Data.Length)
                            {
                                for (int i = 0; i < receivedData.Length; i++)
                                {
                                    if (receivedData[i] != versionMessage.Data[i])
                                    {
                                        return false;
                                    }
                                }
                                return true;
                            }
                            return false;
                        });
                        var integrityChecked = integrityCheck();
                        var integrityCheckedInt = integrityChecked ? 1 : 2;

                        System.Windows.MessageBox.Show(
                            string.Format("Error encountered while trying to connect to drive: {0}", integrityCheckedInt),
                            "Communication Error",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Error);
                    }
                },
                errorData =>
                {
                    // Only an error reply of exactly five bytes that starts 0x01, 0xE7 keeps
                    // isIxbeza true. Any other length or leading bytes clears it.
                    if (errorData.Length != 5 ||
                    ((errorData.Length > 2 && (errorData[0] != 0x1 || errorData[1] != 0xE7))))
                    {
                        isIxbeza = false;
                    }
                });
            }
            catch (TimeoutException)
            {
                // No reply in time means no Ixbeza drive was found at this rate.
                isIxbeza = false;
            }
            return Tuple.Create(isIxbeza, driveType, versionString);
        }

        /// <summary>
        /// Reads register 21701 as a big endian value; returns null when the drive replies with an
        /// error or not at all.
        /// </summary>
        private int? getIxbezaSubversion()
        {
            ReadValueParam subversionMessage = new ReadValueParam(21701, 1);
            int? version = null;
            MemoBusDownloadWorker worker = new MemoBusDownloadWorker(535);
            try
            {
                worker.TransmitReceiveSingle(subversionMessage, receivedData =>
                {
                    byte[] data = new byte[] { receivedData[6], receivedData[7] };
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(data);
                    version = BitConverter.ToUInt16(data, 0);
                },
                errorData =>
                {
                });
            }
            catch (TimeoutException) { }
            return version;
        }
    }
}
