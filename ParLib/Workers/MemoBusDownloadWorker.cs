/*
 * Downloads a drive's parameter set over a MemoBus serial link on a BackgroundWorker thread and
 * collects each parameter as an item in Parameters. DoWork runs a state machine. It first reads
 * the list of modified registers, the display unit and the control mode. It then walks the M1000
 * parameter iterator, reads three firmware version values, and walks the Ixbeza iterator. Numeric
 * parameters are read as detail, maximum, minimum, value and default; list parameters as value and
 * default. All reads share the static COMPort, and the unit and control mode read first decide the
 * response factory and which parameters are kept, so they must come before the walk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO.Ports;
using System.ComponentModel;
using ParLib.Protocols;
using ParLib.Protocols.UploadDownload.Messages.MemoBus;
using ParLib.Items;
using Newtonsoft.Json;
using ParLib.Drives;
using ParLib.Workers;
using System.Windows;
using ParLib.Protocols.UploadDownload;

namespace ParLib.Workers
{
    /// <summary>
    /// A BackgroundWorker whose DoWork handler is attached only by the two-argument constructor, so
    /// the other constructors decide whether RunWorkerAsync starts a download.
    /// </summary>
    public class MemoBusDownloadWorker : BackgroundWorker
    {
        /// <summary>
        /// Current step of the DoWork state machine; STOP ends the loop.
        /// </summary>
        private MemobusDownloadState state;
        /// <summary>
        /// Which iterator DoWork is walking: M1000 first, then IXBEZA after the VERSION step.
        /// </summary>
        private MemoBusMenuState menuState;
        Stopwatch watch = new Stopwatch();
        SortedList<int, int> regToIndexList = new SortedList<int, int>();
        /// <summary>
        /// One progress object reused for every ReportProgress call; ParameterCount counts only
        /// added items, while ByteCount mirrors the port's byte counter.
        /// </summary>
        private DownloadWorker.DownloadProgress _progress;
        /// <summary>
        /// Set by getControl; ScrollToValidParam uses it to drop parameters of other modes, and
        /// list reads pass it on to the factory.
        /// </summary>
        private ControlMode controlmode;
        /// <summary>
        /// Set by getUnit; it is also passed to the factory used for the unit read itself, where it
        /// still holds its earlier value.
        /// </summary>
        private M1000UnitSelection units;
        /// <summary>
        /// Null until getUnit runs, so every read in the parameter walk depends on the UNIT step
        /// coming first.
        /// </summary>
        private ParItemFactory itemFactory;

        #region external functions
        public Drive Drive { get; protected set; }
        public long Timeout { get; set; }

        /// <summary>
        /// Filled in download order by DoWork; getVersion inserts three items in the middle rather
        /// than at the end.
        /// </summary>
        public List<ParItem> Parameters;

        /// <summary>
        /// Looks up the database hash and number for the drive's current Version string, so Drive
        /// must be set first.
        /// </summary>
        public void GetDatabaseVersion(out string hash, out string number)
        {
            ParLib.Protocols.UploadDownload.Messages.MemoBus.JaltadexM1000JsonIterator.GetDBVersion(
                              Drive.Version, out hash, out number);
        }

        #endregion
        /// <summary>
        /// Sum of the parameter counts of the two iterators DoWork walks, built anew from
        /// Drive.Version on each get, so it follows whatever version the drive holds at that
        /// moment.
        /// </summary>
        public int TotalToDownload
        {
            get
            {
                var iter = new ParLib.Protocols.UploadDownload.Messages.MemoBus.JaltadexM1000JsonIterator(Drive.Version);
                var ixbeza_iter = new IxbezaInterfaceParamIterator(Drive.Version);
                return iter.getParamCount() + ixbeza_iter.getParamCount();
            }
        }

        /// <summary>
        /// Chains to the full constructor with a Timeout of -1.
        /// </summary>
        public MemoBusDownloadWorker(Drive drive)
            :this(-1, drive)
        {

        }

        /// <summary>
        /// Sends one read with no retry and reports whether a valid reply came back; a failed
        /// reply, a timeout or an I/O error all give false, while other exceptions propagate.
        /// </summary>
        public bool TestConnection()
        {
            try
            {
                MemoBusUploadDownloadMessage message = new ReadValueParam(0x4d, 1);
                var retVal = false;
                // Both callbacks run inside this call, so retVal is already set when it is
                // returned.
                TransmitReceiveSingle(message, onSuccess: r => { retVal = true; },
                      onError: e => { retVal = false; });

                return retVal;
            }
            catch (System.TimeoutException)
            {
                return false;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets only Timeout; Drive and Parameters stay null and no DoWork handler is attached,
        /// unlike the two-argument constructor.
        /// </summary>
        public MemoBusDownloadWorker(long timeout)
        {
            Timeout = timeout;
        }

        public MemoBusDownloadWorker(long timeout, Drive drive)
        {
            Timeout = timeout;

            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;

            Drive = drive;
            Parameters = new List<ParItem>();
            // The handler runs on a thread-pool thread when RunWorkerAsync is called;
            // ReportProgress and CancellationPending rely on the two flags set above.
            DoWork += new DoWorkEventHandler(MemoBusDownload_DoWork);
        }

        /// <summary>
        /// Each loop pass handles one state and picks the next. Cancellation is checked before
        /// every state, so a cancel takes effect between two reads but not during one.
        /// </summary>
        private void MemoBusDownload_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ParamIterator iter = null;
                var version = Drive.Version;
                // The version string is captured here, so the Ixbeza iterator built later gets
                // this value and not the one getVersion writes into Drive.Version.
                iter = new JaltadexM1000JsonIterator(version);
                _progress = new DownloadWorker.DownloadProgress();
                MemoBusUploadDownloadMessage message = null;
                ParItem curItem = null;
                List<int> modifiedregs = null;

                state = MemobusDownloadState.MODIFIED;
                menuState = MemoBusMenuState.M1000;
                int regnum = 0;

                // Stale input and the byte counter are cleared so ByteCount in the progress
                // reports counts only this download.
                COMPort.CleanBuffers();
                COMPort.ResetByteCounter();
                // GetModifiedList sets its own timeouts and writes 535 in its finally block, so
                // every read after the MODIFIED step runs with 535 rather than 2000.
                COMPort.ReadTimeout = 2000;

                while (state != MemobusDownloadState.STOP)
                {
                    if (CancellationPending)
                    {
                        e.Cancel = true;
                        state = MemobusDownloadState.STOP;
                        break;
                    }

                    switch (state)
                    {
                        case MemobusDownloadState.MODIFIED:
                            // A list that could not be read is no list: every default is read.
                            if (!GetModifiedList(out modifiedregs))
                            {
                                modifiedregs = null;
                            }
                            // UNIT has to run before START because it builds itemFactory, and
                            // CONTROL before START because scrolling filters on controlmode.
                            state = MemobusDownloadState.UNIT;
                            continue;
                        case MemobusDownloadState.UNIT:
                            units = getUnit(iter);
                            state = MemobusDownloadState.CONTROL;
                            continue;

                        case MemobusDownloadState.CONTROL:
                            controlmode = getControl(iter);
                            state = MemobusDownloadState.START;
                            continue;

                        // Reached only when the M1000 walk is exhausted; the version items are
                        // inserted, then the walk restarts at START on the Ixbeza iterator.
                        case MemobusDownloadState.VERSION:
                            getVersion(iter); 
                            state = MemobusDownloadState.START;
                            iter = new IxbezaInterfaceParamIterator(version);
                            menuState = MemoBusMenuState.IXBEZA;
                            continue;

                        // Finds the next accepted parameter and chooses its first read: DETAIL for
                        // numeric parameters, VALUE for text parameters.
                        case MemobusDownloadState.START:
                            switch (menuState)
                            {
                                case MemoBusMenuState.M1000:
                                    // When the M1000 list runs out, the firmware versions are read
                                    // once. Then the loop switches to the Ixbeza list. When that
                                    // list is also exhausted, the download ends.
                                    if (!ScrollToValidParam(iter))
                                    {
                                        state = MemobusDownloadState.VERSION;
                                        break;
                                    }
                                    state = determineState(iter);
                                    regnum = iter.getParamRegNum();
                                    break;
                                case MemoBusMenuState.IXBEZA:
                                    if (!ScrollToValidParam(iter))
                                    {
                                        state = MemobusDownloadState.STOP;
                                        break;
                                    }
                                    state = determineState(iter);
                                    regnum = iter.getParamRegNum();
                                    break;
                            }

                            // A fresh item is created for each parameter; when the branch above
                            // chose VERSION or STOP, neither test matches and curItem is left as
                            // it is.
                            if (state == MemobusDownloadState.DETAIL)
                            {
                                curItem = new M1000NumericParItem();
                            }
                            else if (state == MemobusDownloadState.VALUE)
                            {
                                curItem = new M1000ListParItem();
                            }
                            break;

                        // Numeric items go DETAIL, MAX, MIN, VALUE, INITIAL; list items enter at
                        // VALUE. The return values of these reads are ignored, so a reply with
                        // error code 2 leaves that field unread and the walk goes on, while other
                        // repeated failures throw.
                        case MemobusDownloadState.MAX:
                            message = new ReadMaxParam(regnum, false);
                            TransmitReceiveSingle(message, curItem, itemFactory, iter, true, true, false);
                            state = MemobusDownloadState.MIN;
                            break;

                        case MemobusDownloadState.MIN:
                            message = new ReadMinParam(regnum, false);
                            TransmitReceiveSingle(message, curItem, itemFactory, iter, true, true, false);
                            state = MemobusDownloadState.VALUE;
                            break;

                        // A detail read refused with code 2, or an item whose isMonitor flag is
                        // set after the read, goes to SKIP: it is never added to Parameters and
                        // gets no further reads.
                        case MemobusDownloadState.DETAIL:
                            message = new ReadDetailParam(regnum);
                            if (!TransmitReceiveSingle(message, curItem, itemFactory, iter, true, true, false) || curItem.isMonitor)
                            {
                                state = MemobusDownloadState.SKIP;
                                break;
                            }
                            state = MemobusDownloadState.MAX;

                            break;

                        case MemobusDownloadState.VALUE:
                            message = new ReadValueParam(regnum, false);
                            TransmitReceiveSingle(message, curItem, itemFactory, iter, true, true, false);
                            state = MemobusDownloadState.INITIAL;
                            break;

                        // When the modified list is known and this register is not in it, the
                        // current value is taken as the default without a request. Example: list
                        // {384}, numeric register 385 with value 50 gives DefaultValue 50. With no
                        // list (null) or a listed register, the default is read from the drive.
                        case MemobusDownloadState.INITIAL:
                            if (modifiedregs != null && !modifiedregs.Contains(regnum))
                            {
                                var numParItem = curItem as ParLib.Items.M1000NumericParItem;

                                if (null != numParItem)
                                {
                                    numParItem.DefaultValue = numParItem.Value;
                                }
                                else
                                {
                                    var listParItem = curItem as ParLib.Items.M1000ListParItem;
                                    if (null != listParItem)
                                    {
                                        listParItem.DefaultValue = listParItem.Value;
                                    }
                                }
                            }
                            else
                            {
                                 message = new ReadDefaultParam(regnum);
                                 TransmitReceiveSingle(message, curItem, itemFactory, iter, true, true, false);
                            }
                            state = MemobusDownloadState.NEXT;
                            break;

                        // The item is added first and named afterwards; the later fields land on
                        // the same object. Both menu branches behave alike, chosen by the
                        // iterator's isText.
                        case MemobusDownloadState.NEXT:

                            Parameters.Add(curItem);
                            switch (menuState)
                            {
                                case MemoBusMenuState.M1000:
                                    if (iter.isText())
                                    {
                                        CompleteListParam(curItem as ParLib.Items.M1000ListParItem, iter);
                                    }
                                    else
                                    {
                                        CompleteParam(curItem as ParLib.Items.M1000NumericParItem, iter);
                                    }
                                    break;
                                case MemoBusMenuState.IXBEZA:
                                    if (iter.isText())
                                    {
                                        CompleteListParam(curItem as ParLib.Items.M1000ListParItem, iter);
                                    }
                                    else
                                    {
                                        CompleteParam(curItem as ParLib.Items.M1000NumericParItem, iter);
                                    }
                                    break;
                            }
                            _progress.ParameterCount++;
                            // C# forbids falling through, so goto case shares the progress report
                            // with skipped parameters.
                            goto case MemobusDownloadState.SKIP;
                        case MemobusDownloadState.SKIP:
                            // Progress is reported for added and skipped parameters alike, always
                            // with percentage 0; curItem is cleared so nothing carries into the
                            // next parameter.
                            _progress.ByteCount = COMPort.ByteCounter;
                            ReportProgress(0, _progress);
                            curItem = null;
                            state = MemobusDownloadState.START;
                            break;

                    }
                }
            }
            catch (Drives.UnsupportedDriveException ex)
            {
                // The error is shown and rethrown; BackgroundWorker then hands it to
                // RunWorkerCompleted through its Error property.
                MessageBox.Show(ex.Message, caption: "Error Reading from drive", button: MessageBoxButton.OK, icon: MessageBoxImage.Hand);
                throw;
            }
            catch (System.IO.IOException)
            {
                throw;
            }
            finally
            {
                // Runs on success, cancellation and failure alike.
                COMPort.StopDelayTimer();
            }
        }

        /// <summary>
        /// Numeric items get TypeNo 0 and reuse their English limits as metric limits, so both unit
        /// systems share the range read by MAX and MIN.
        /// </summary>
        private void CompleteParam(M1000NumericParItem item, ParamIterator iter)
        {
            item.Name = iter.getParamText();
            item.StandardName = iter.getStandardName();
            item.MenuNo = iter.getMenuNo(null);
            item.SubMenuNo = iter.getSubMenuNo();
            item.ItemNo = iter.getItemNo();
            item.TypeNo = 0;

            item.MetricMax = item.EnglishMax;
            item.MetricMin = item.EnglishMin;
        }

        /// <summary>
        /// Same naming fields as CompleteParam, but TypeNo 1 and no limits copied.
        /// </summary>
        private void CompleteListParam(M1000ListParItem item, ParamIterator iter)
        {
            item.MenuNo = iter.getMenuNo(null);
            item.SubMenuNo = iter.getSubMenuNo();
            item.ItemNo = iter.getItemNo();
            item.TypeNo = 1;
            item.Name = iter.getParamText();
            item.StandardName = iter.getStandardName();
        }

        /// <summary>
        /// Reads the display-unit register named by the iterator and maps reply values 0 to 8 onto
        /// M1000UnitSelection; any other value leaves NULL. For example, a reply of 2 gives RMIN.
        /// The iterator is pointed at its unit table for the read, then reset so the walk starts
        /// from the beginning. The result is stored in units and in a new itemFactory used by every
        /// later read.
        /// </summary>
        public M1000UnitSelection getUnit(ParamIterator iter)
        {
            M1000UnitSelection unit = M1000UnitSelection.NULL;
            ParItem curItem = new M1000ListParItem();
            MemoBusUploadDownloadMessage message = new ReadValueParam(iter.getUnit());
            iter.setSttToUnits();
            // Control-mode checks on lists are off here because getControl has not run yet.
            TransmitReceiveSingle(message, curItem, new ParItemFactory(new M1000ResponseFactory(units)), iter, CheckControlModeOnLists: false, closePortOnError: true, skipSettingSttTable: true);
            CompleteListParam(curItem as ParLib.Items.M1000ListParItem, iter);

            switch (curItem.Value)
            {
                case 0:
                    unit = M1000UnitSelection.HZ;
                    break;
                case 1:
                    unit = M1000UnitSelection.DEC;
                    break;
                case 2:
                    unit = M1000UnitSelection.RMIN;
                    break;
                case 3:
                    unit = M1000UnitSelection.USERUNITS;
                    break;
                case 4:
                    unit = M1000UnitSelection.MS;
                    break;
                case 5:
                    unit = M1000UnitSelection.MSMS2;
                    break;
                case 6:
                    unit = M1000UnitSelection.FTMIN;
                    break;
                case 7:
                    unit = M1000UnitSelection.CONTRACTMS;
                    break;
                case 8:
                    unit = M1000UnitSelection.CONTRACTFPM;
                    break;
            }
            iter.resetParams();
            units = unit;
            itemFactory = new ParItemFactory(new M1000ResponseFactory(units));
            return unit;
        }

        /// <summary>
        /// Reads three version registers and inserts them, in this order, right after the first
        /// item named Display Units; if none exists, FindIndex gives -1 and they go to positions 0
        /// to 2. Drive.Version becomes the flash value as text. TreeDisplayVersion joins flash and
        /// drive firmware, so flash 1020 and firmware 5 give (1020-5).
        /// </summary>
        private void getVersion(ParamIterator iter)
        {
            M1000NumericParItem flash = new M1000NumericParItem();
            M1000NumericParItem rom = new M1000NumericParItem();
            M1000NumericParItem driveFirmware = new M1000NumericParItem();
            MemoBusUploadDownloadMessage message = new ReadValueParam(0x5285);
            MemoBusUploadDownloadMessage messagerom = new ReadValueParam(0x5286);
            MemoBusUploadDownloadMessage messageDrive = new ReadValueParam(0x54c5);

            TransmitReceiveSingle(message, flash, new ParItemFactory(new M1000ResponseFactory(units)), iter);
            TransmitReceiveSingle(messagerom, rom, new ParItemFactory(new M1000ResponseFactory(units)), iter);
            TransmitReceiveSingle(messageDrive, driveFirmware, new ParItemFactory(new M1000ResponseFactory(units)), iter);

            // One single-entry array serves as both display formats for all three items.
            byte[] validRanges = new byte[] { 0 };

            flash.Name = "SW No. (Flash)";
            flash.StandardName = "U1-25";
            flash.MenuNo = 3;
            flash.SubMenuNo = 0;
            flash.EnglishFormat = validRanges;
            flash.MetricFormat = validRanges;

            rom.Name = "SW No. (ROM)";
            rom.StandardName = "U1-26";
            rom.MenuNo = 3;
            rom.SubMenuNo = 0;
            rom.EnglishFormat = validRanges;
            rom.MetricFormat = validRanges;

            driveFirmware.Name = "Drive Firm Ver";
            driveFirmware.StandardName = "U7-01";
            driveFirmware.MenuNo = 3;
            driveFirmware.SubMenuNo = 0;
            driveFirmware.EnglishFormat = validRanges;
            driveFirmware.MetricFormat = validRanges;

            Predicate<ParItem> findDisplayUnit = item => item.Name == "Display Units";
            var index = Parameters.FindIndex(match: findDisplayUnit);
            Parameters.Insert(index + 1, flash);
            Parameters.Insert(index + 2, rom);
            Parameters.Insert(index + 3, driveFirmware);
            Drive.Version = flash.Value.ToString();

            if (flash.Value >= 2000)
            {
                Drive.TreeDisplayVersion = String.Format("({0}-{1})", flash.Value, driveFirmware?.Value ?? 0);
            }
            else if (flash.Value < 2000)
            {
                Drive.TreeDisplayVersion = String.Format("({0}-{1})", flash.Value, driveFirmware?.Value ?? 0);
            }
        }

        /// <summary>
        /// Same pattern as getUnit for the control-mode register: values 0, 2, 3 and 7 map to Vf,
        /// OLV, CLV and PM, and any other value leaves NULL. The iterator is reset afterwards so
        /// the walk starts at its first parameter.
        /// </summary>
        public ControlMode getControl(ParamIterator iter)
        {
            ControlMode mode = ControlMode.NULL;
            ParItem curItem = new M1000ListParItem();
            MemoBusUploadDownloadMessage message = new ReadValueParam(iter.getControl());
            iter.setSttToControl();
            TransmitReceiveSingle(message, curItem, new ParItemFactory(new M1000ResponseFactory(units)), iter, CheckControlModeOnLists: false, closePortOnError: true, skipSettingSttTable: true);
            CompleteListParam(curItem as ParLib.Items.M1000ListParItem, iter);
            switch (curItem.Value)
            {
                case 2:
                    mode = ControlMode.OLV;
                    break;
                case 3:
                    mode = ControlMode.CLV;
                    break;
                case 7:
                    mode = ControlMode.PM;
                    break;
                case 0:
                    mode = ControlMode.Vf;
                    break;
            }

            iter.resetParams();
            return mode;
        }

        /// <summary>
        /// Text parameters need only value and default, so they start at VALUE; all others start at
        /// DETAIL.
        /// </summary>
        private MemobusDownloadState determineState(ParamIterator iter)
        {
            if (iter.isText())
            {
                return MemobusDownloadState.VALUE;
            }
            return MemobusDownloadState.DETAIL;
        }

        /// <summary>
        /// Takes a menu item only if its modes contain the string for the current control mode; a
        /// NULL mode never matches. Example: mode CLV, modes containing CLV and list false give
        /// DETAIL. Rejected items return START.
        /// </summary>
        private MemobusDownloadState determineState(StandardMenuParameterItem item)
        {
            var valid = false;
            switch (controlmode)
            {
                case ControlMode.Vf:
                    if (item.modes.Contains("V/F"))
                    {
                        valid = true;
                    }
                    break;
                case ControlMode.CLV:
                    if (item.modes.Contains("CLV"))
                    {
                        valid = true;
                    }
                    break;
                case ControlMode.OLV:
                    if (item.modes.Contains("OLV"))
                    {
                        valid = true;
                    }
                    break;

                case ControlMode.PM:
                    if (item.modes.Contains("PM"))
                    {
                        valid = true;
                    }
                    break;
                default:
                    break;

            }

            if (valid)
            {
                if (item.list)
                {
                    return MemobusDownloadState.VALUE;
                }
                else
                {
                    return MemobusDownloadState.DETAIL;
                }
            }
            else
            {
                return MemobusDownloadState.START;
            }
        }

        // The iterator whose current parameter has been tested; an iterator not scrolled yet stands
        // on its first parameter, which is tested before stepping on.
        private ParamIterator testedIter;

        /// <summary>
        /// Moves iter to the next parameter that passes the firmware, menu and control-mode checks
        /// and has a register number other than -1, and returns false when none is left. Example: a
        /// new iterator over A (invalid) and B (valid) tests A, steps to B and returns true; the
        /// next call steps past B before testing.
        /// </summary>
        private bool ScrollToValidParam(ParamIterator iter)
        {
            var found = false;
            while (!found)
            {
                if (testedIter != iter || iter.hasNext())
                {
                    if (testedIter == iter)
                    {
                        iter.nextParam();
                    }
                    testedIter = iter;
                    if (iter.isValidFirmwareVersion() && iter.isInValidMenu() && iter.isValidControlMode(controlmode) && iter.getParamRegNum() != -1)
                    {
                        found = true;
                    }
                }
                else
                {
                    return found;
                }
            }
            return found;
        }

        /// <summary>
        /// Tries a read up to three times: success returns true, a reply with error code 2 returns
        /// false at once, and a timeout on the last try is rethrown. Between tries it waits 40 ms
        /// and clears the port buffers. Failed replies that use up all tries end in
        /// InvalidOperationException, so callers see false only for code 2.
        /// </summary>
        private bool TransmitReceiveSingle(MemoBusUploadDownloadMessage message, ParItem curItem, ParItemFactory itemFactory, ParamIterator iter,
            bool CheckControlModeOnLists = true, bool closePortOnError = true, bool skipSettingSttTable = false)
        {
            for (var count = 3; count >0; count--)
            {
                Int32? errorCode;
                try
                {
                    if (TransmitReceiveSingleOnce(message, curItem, itemFactory, iter,
                                out errorCode, CheckControlModeOnLists, closePortOnError,
                                skipSettingSttTable))
                    { return true; }
                    if (errorCode == 2) { return false; }
                }
                catch (TimeoutException)
                {
                    if (count == 1)
                    {
                        throw;
                    }
                }
                System.Threading.Thread.Sleep(40);
                COMPort.CleanBuffers();
            }
            throw new InvalidOperationException("Packet Loss: an invalid response was received from the drive");
        }


        /// <summary>
        /// Sends one request and, on a valid reply, has the factory update the item according to
        /// its type; an item of neither type is left unchanged but still counts as success. On
        /// failure the buffers are cleared, and a five-byte reply yields its third byte as
        /// errorCode.
        /// </summary>
        private bool TransmitReceiveSingleOnce(MemoBusUploadDownloadMessage message, ParItem curItem, ParItemFactory itemFactory,
            ParamIterator iter, out Int32? errorCode, bool CheckControlModeOnLists = true, bool closePortOnError = true, bool skipSettingSttTable = false)
        {
            // Detail requests keep their own count; every other request is set to read one value.
            if (!(message is ReadDetailParam))
            {
                message.setN(1);
            }
            // Count and CRC are set again on every attempt; they replace the earlier ones, so a
            // retry sends the same frame.
            message.appendCRC();
            errorCode = null;
            byte[] buffer;
            if (COMPort.WriteReadMemobus(message.Data, 0, message.Data.Length, message.ResponseLength, out buffer))
            {
                if (curItem is NumericParItem || curItem is M1000NumericParItem)
                {
                    itemFactory.UpdateNumericParItem(buffer, message, (M1000NumericParItem)curItem);
                }

                else if (curItem is ListParItem || curItem is M1000ListParItem)
                {
                    itemFactory.UpdateListParItem(buffer, message, (M1000ListParItem)curItem, iter, CheckControlModeOnLists, controlmode, skipSettingSttTable);
                }
                return true;
            }
            else
            {
                COMPort.CleanBuffers();
                if (buffer.Length == 5)
                {
                    errorCode = buffer[2];
                }
                return false;
            }

        }

        /// <summary>
        /// A single attempt with no retry; the reply buffer is handed to whichever callback matches
        /// the outcome.
        /// </summary>
        public void TransmitReceiveSingle(MemoBusUploadDownloadMessage message, Action<byte[]> onSuccess, Action<byte[]> onError)
        {
            byte[] buffer;
            if (COMPort.WriteReadMemobus(message.Data, 0, message.Data.Length, message.ResponseLength, out buffer))
            {
                onSuccess(buffer);
            }
            else
            {
                onError(buffer);
            }
        }

        /// <summary>
        /// Reads one section of the modified-register list into modReg. Bytes 4 and 5 give a
        /// big-endian count, and registers follow as big-endian pairs from byte 6 while i stays
        /// below count + 6. Example: count 4 reads pairs at 6 and 8, giving two registers. more is
        /// true only when the count is 240 and at least one pair was read. A zero count returns
        /// true with nothing added.
        /// </summary>
        private static bool getModifiedList_Subset(ReadModified msg, ref List<int> modReg, out bool more)
        {
            more = false;
            byte[] buffer;
            if (COMPort.WriteReadMemobus(msg.Data, 0, msg.Data.Length, msg.ResponseLength, out buffer))
            {
                int modifiedCount = (buffer[4] << 8) + buffer[5];
                if (modifiedCount == 0)
                {
                    return true;
                }
                for (int i = 6; i < modifiedCount + 6; i += 2)
                {
                    int nextModReg = (buffer[i] << 8) + buffer[i + 1];
                    modReg.Add(nextModReg);
                    more = modifiedCount == 240;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the list from the first section and, when more is set, the last section. A failed
        /// reply or a timeout returns false, and DoWork then treats the list as unknown. The read
        /// timeout is 2000 ms for the first section and 1000 ms for the second, and is set to 535
        /// on every exit.
        /// </summary>
        public static bool GetModifiedList(out List<int> modReg)
        {
            modReg = new List<int>();
            try
            {
                // appendCRC's return value is cast back to ReadModified before it is sent.
                ReadModified msg = (ReadModified)new ReadModified(ReadModified.Section.First120).appendCRC();
                COMPort.ReadTimeout = 2000;
                bool more;
                if (!getModifiedList_Subset(msg, ref modReg, out more))
                {
                    return false;
                }
                if (more)
                {
                    COMPort.ReadTimeout = 1000;
                    if (!getModifiedList_Subset(
                        (ReadModified)new ReadModified(ReadModified.Section.Last30).appendCRC(), ref modReg, out more))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
            finally
            {
                COMPort.ReadTimeout = 535;
            }
        }
    }
}
