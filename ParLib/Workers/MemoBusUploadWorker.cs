/*
 * Uploads a parameter set to a drive over a MemoBus serial link on a background thread. DoWork
 * fills the item queue from a .par or .parx file when none was given, then runs a small state
 * machine. First the special parameters, which can reshape ranges and visibility, are checked
 * against the drive, confirmed with the user, written and verified. Then each queued item is
 * mapped to a register and, when it qualifies, written, and a ROM write ends the run. Write
 * failures are classified by ErrorParser and collected in LoggedErrors, while one shared progress
 * object counts parameters, bytes and errors for ReportProgress.
 */
using ParLib.Drives;
using ParLib.Items;
using ParLib.Protocols;
using ParLib.Protocols.UploadDownload.Messages;
using ParLib.Protocols.UploadDownload.Messages.MemoBus;
using ParLib.Protocols.UploadDownload.Messages.MemoBus.ErrorStrings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace ParLib.Workers
{
    public class MemoBusUploadWorker : BackgroundWorker
    {

        private string _Source;
        private Queue<ParItem> _Items;
        private Drive _Drive;
        private List<ErrorString> _loggedErrors;
        /// <summary>
        /// One progress object is reused for every ReportProgress call, so handlers receive the
        /// same instance with counts that keep changing.
        /// </summary>
        private UploadWorker.UploadProgress _progress;
        
        /// <summary>
        /// Current step of the DoWork state machine; a cancellation forces it to STOP so the ROM
        /// write still happens.
        /// </summary>
        MemoBusUploadState state;
        int parFileVersion;

        public long Timeout 
        {
            get; set;
        }

        public string Source
        {
            get
            {
                return _Source;
            }
            set
            {
                _Source = value;
            }
        }

        public Queue<ParItem> Items
        {
            get
            {
                return _Items;
            }
            protected set
            {
                _Items = value;
            }
        }

        public Drive Drive
        {
            get
            {
                return _Drive;
            }
            set
            {
                _Drive = value;
            }
        }

        public List<ErrorString> LoggedErrors
        {
            get
            {
                return _loggedErrors;
            }
            private set
            {
                _loggedErrors = value;
            }
        }

        public bool AutoCloseSerialPort { get; set; }

        /// <summary>
        /// Chains to the path constructor with a Timeout of -1.
        /// </summary>
        public MemoBusUploadWorker(System.IO.Ports.SerialPort port, string source) :
            this(source, -1)
        {
        }

        /// <summary>
        /// Leaves Items null, so DoWork loads the queue from the file at Source when it starts.
        /// </summary>
        public MemoBusUploadWorker(string source, long timeout)
        {
            this.Timeout = timeout;
            Source = source;
            this.LoggedErrors = new List<ErrorString>();
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            DoWork += MemoBusUpload_DoWork;
        }


        /// <summary>
        /// The list is copied into a new queue, so dequeuing during the upload leaves the caller's
        /// list unchanged. Source stays null and BuildQueue is skipped, so Drive must already be
        /// set before the worker runs.
        /// </summary>
        public MemoBusUploadWorker(List<ParItem> items, long timeout)
        {
            this.Timeout = timeout;
            this.Items = new Queue<ParItem>(items);
            this.LoggedErrors = new List<ErrorString>();
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            DoWork += MemoBusUpload_DoWork;

        }

        

        /// <summary>
        /// Sets Drive from the file when none was set, because DoWork builds its iterators from
        /// Drive.Version.
        /// </summary>
        public Queue<ParItem> BuildQueue(string source)
        {
            Queue<ParItem> queue = new Queue<ParItem>();

            //check if the file is a par or parx. (par can just call the parx opener)
            if (Path.GetExtension(source).ToLower() == ".par")
            {
                OpenLegacyWorker openLegacy = new OpenLegacyWorker(source);
                // Open_DoWork runs synchronously on this thread rather than as a background job,
                // so ParxFile is filled when it returns.
                openLegacy.Open_DoWork(null, null);
                Drive = Drive ?? openLegacy.ParxFile.Drive;
                foreach (ParItem item in openLegacy.ParxFile.Items)
                {
                    queue.Enqueue(item);
                }
            }
            else
            {
                OpenWorker openX = new OpenWorker(source);
                openX.Open_DoWork(null, null);
                Drive = Drive ?? openX.ParxFile.Drive;
                foreach (ParItem item in openX.ParxFile.Items)
                {
                    queue.Enqueue(item);
                }
            }
            return queue;
        }




        void MemoBusUpload_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Items is filled from Source only when no list was passed in; that also sets
                // Drive when none was set, before the iterators are built from Drive.Version.
                if (Items == null)
                {
                    Items = BuildQueue(Source);
                }
                // Both iterators are keyed by Drive.Version: staticIter resolves ordinary menus
                // and the specials, ixbezaIterator only the menu 4 items.
                ParamIterator staticIter = new JaltadexM1000JsonIterator(Drive.Version);
                ParamIterator ixbezaIterator = new IxbezaInterfaceParamIterator(Drive.Version);
                ParItem itemToUpload;
                List<int> modReg = null;
                bool modList = false;

                Console.WriteLine(string.Format("Uploading {0} items", Items.Count));

                _progress = new UploadWorker.UploadProgress(Items.Count);
                state = MemoBusUploadState.STARTUPLOAD;
                // States run STARTUPLOAD, UPLOADSPECIAL, then SENDNEXT once per item plus one more
                // pass that finds the queue empty, then STOP and DONE. For 3 items SENDNEXT runs 4
                // times, and ReportProgress fires on each of those passes.
                while (state != MemoBusUploadState.DONE)
                {
                    // Cancellation is checked before each step and jumps to STOP, so a ROM write
                    // is still sent for whatever was already written.
                    if (CancellationPending)
                    {
                        e.Cancel = true;
                        state = MemoBusUploadState.STOP;
                    }
                    switch (state)
                    {
                        case MemoBusUploadState.STARTUPLOAD:
                            state = MemoBusUploadState.UPLOADSPECIAL;
                            break;
                        case MemoBusUploadState.UPLOADSPECIAL:
                            // A refusal or failure in the special step ends the job as cancelled
                            // without the final ROM write; the finally block still stops the delay
                            // timer.
                            if (!UploadSpecialConfirmAndWait(staticIter))
                            {
                                e.Cancel = true;
                                return;
                            }
                            // Modified-only mode needs both the file's version values to match
                            // Drive.Version and the drive's modified-register list to be read.
                            // Because of the short-circuit, that list is only requested when the
                            // versions match; otherwise modReg stays null and every qualifying
                            // item is sent.
                            modList = CompareVersionToDrive(staticIter) && MemoBusDownloadWorker.GetModifiedList(out modReg);
                            state = MemoBusUploadState.SENDNEXT;
                            break;
                        case MemoBusUploadState.SENDNEXT:
                            if (Items.Count > 0)
                            {
                                itemToUpload = Items.Dequeue();
                                UploadParameter(staticIter, ixbezaIterator, itemToUpload, modReg, modList);
                            }
                            else
                            {
                                state = MemoBusUploadState.STOP;
                            }
                            ReportProgress(0, _progress);
                            break;
                        case MemoBusUploadState.STOP:
                            TransmitROMWrite();
                            state = MemoBusUploadState.DONE;
                            break;
                    }
                }
                // Items.Count here is the number left unsent, which is nonzero only after a
                // cancellation.
                Console.WriteLine(string.Format("Uploaded all but {0} items", Items.Count));
            }
            finally
            {
                // Runs even when TransmitSingleWrite throws on a HALT error or a final timeout, so
                // the port's delay timer is stopped on every exit.
                COMPort.StopDelayTimer();
            }
        }

        /// <summary>
        /// Builds "&lt;U1-25&gt;_&lt;U7-01&gt;" from the values in the file and compares it with
        /// Drive.Version; e.g. 1234 and 7 give "1234_7", and a missing parameter contributes -1,
        /// giving "1234_-1".
        /// </summary>
        private bool CompareVersionToDrive(ParamIterator iter)
        {
            getParameterValueFromList("U1-25", iter, out int softA);
            getParameterValueFromList("U7-01", iter, out int softB);
            return $"{softA}_{softB}" == Drive.Version;
        }

        /// <summary>
        /// Sends one item. Menu 4 items are looked up by name in ixbezaIterator; all others get a
        /// register from iter by StandardName plus menu and submenu. An item counts as a parameter
        /// once its register is found, even when ShouldUpload or the modified filter leaves it
        /// unsent.
        /// </summary>
        private void UploadParameter(ParamIterator iter, ParamIterator ixbezaIterator, ParItem itemToUpload,
            List<int> modReg, bool justUploadModified)
        {
            if (isIxbezaMenuItem(itemToUpload))
            {
                // A null register means the ixbeza map doesn't know the name; such an item leaves
                // this method with nothing counted or logged.
                int? register = ixbezaIterator[itemToUpload.Name];
                if (register != null)
                {
                    int reg = register.Value;
                    if (ixbezaIterator.ShouldUpload(reg))
                    {
                        WriteValue write = new WriteValue(reg);
                        // In modified-only mode an item is sent when its numeric or list value
                        // differs from its default, or when the drive lists its register as
                        // modified. The null-conditional casts make the other type's comparison
                        // null against null, which is false, so only the matching type counts; for
                        // an item of neither M1000 type only modReg decides.
                        if (!justUploadModified || (itemToUpload as M1000NumericParItem)?.Value != (itemToUpload as M1000NumericParItem)?.DefaultValue  
                            || (itemToUpload as M1000ListParItem)?.Value != (itemToUpload as M1000ListParItem)?.DefaultValue || modReg.Contains(reg))
                        {
                            if (TransmitSingleWrite(write, itemToUpload, reg, itemToUpload.Value,
                                    iter.getParamTextFromStandardName(itemToUpload.Name) ?? itemToUpload.Name) != 0)
                            {
                                _progress.ErrorCount += 1;
                            }
                        }
                        // ByteCount grows by the message size for every register that passes
                        // ShouldUpload, whether the filter sent it or not.
                        _progress.ByteCount += write.Data.Length;

                    }
                    _progress.ParameterCount += 1;
                    return;
                }
            }
            else
            {
                if (itemToUpload.StandardName == null)
                {
                    // A missing StandardName is resolved from the display name and the menu and
                    // submenu string ids, then stored on the item so later lookups reuse it.
                    itemToUpload.StandardName = iter.getStandardNameFromParamText(itemToUpload.Name, iter.getMenuStringId(itemToUpload.MenuNo), iter.getSubMenuStringID(itemToUpload.MenuNo, itemToUpload.SubMenuNo));
                }
                if (iter.getRegisterForName(itemToUpload.StandardName, out int reg, itemToUpload.MenuNo, itemToUpload.SubMenuNo))
                {

                    if (iter.ShouldUpload(reg))
                    {
                        WriteValue write = new WriteValue(reg);
                        if (!justUploadModified || (itemToUpload as M1000NumericParItem)?.Value != (itemToUpload as M1000NumericParItem)?.DefaultValue
                            || (itemToUpload as M1000ListParItem)?.Value != (itemToUpload as M1000ListParItem)?.DefaultValue || modReg.Contains(reg))
                        {
                            if (TransmitSingleWrite(write, itemToUpload, reg, itemToUpload.Value,
                                    iter.getParamTextFromStandardName(itemToUpload.Name) ?? itemToUpload.Name) != 0)
                            {
                                _progress.ErrorCount += 1;
                            }
                        }
                        _progress.ByteCount += write.Data.Length;
                    }
                    _progress.ParameterCount += 1;
                    return;
                }
                else
                {
                    // An unmapped name counts as both a processed parameter and an error, and is
                    // logged with its display text when one is available.
                    _progress.ParameterCount += 1;
                    _progress.ErrorCount += 1;
                    LoggedErrors.Add(new ErrorString("was not found in any menu",
                        iter.getParamTextFromStandardName(itemToUpload.Name) ?? itemToUpload.Name, null, null, null, null));
                }
            }
        }

        /// <summary>
        /// Builds a number from the name's characters: the first letter's place in the alphabet
        /// (A=1), then the second character, then the characters at index 3 and 4. E.g. "B1-02"
        /// gives "2"+"1"+"02" = 2102. Names shorter than 5 characters make Substring throw.
        /// </summary>
        private int getRegister(String name)
        {
            return int.Parse(Char.ToUpper(name.ToCharArray()[0]) - 64 + name.Substring(1, 1) + name.Substring(3, 2));
        }

        private bool isIxbezaMenuItem(ParItem item)
        {
            return item.MenuNo == 4;
        }

        /// <summary>
        /// Looks up a parameter's value in the whole queue without removing anything, leaving value
        /// at -1 when it isn't found. The first item decides the matching mode: if it has a
        /// StandardName, names are compared with StandardName; otherwise each Name is tried first
        /// directly and then against the display text iter gives for the name, always ignoring
        /// case. An empty queue makes Peek throw InvalidOperationException.
        /// </summary>
        private bool getParameterValueFromList(String name, ParamIterator iter, out int value)
        {
            value = -1;
            if ( Items.Peek().StandardName != null)
            {
                foreach (ParItem item in Items)
                {
                    if (item.StandardName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        value = item.Value;
                        return true;
                    }
                }
            }
            else
            {
                foreach (ParItem item in Items)
                {
                    if (item.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        value = item.Value;
                        return true;
                    }
                }

                foreach (ParItem item  in Items)
                {
                    // This second pass covers files whose items store display text rather than the
                    // standard name; the display text is looked up again for every item.
                    if (item.Name.ToLower() == iter.getParamTextFromStandardName(name).ToLower())
                    {
                        value = item.Value;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false to abort the whole upload. It first reads from the drive each special that
        /// the file holds and collects those whose drive value differs; a failed read warns and
        /// aborts. If any differ the user must confirm. The differing specials are then written
        /// first, because they can change ranges and visibility of later parameters, each is
        /// verified by reading it back, and a ROM write commits them.
        /// </summary>
        private bool UploadSpecialConfirmAndWait(ParamIterator iter)
        {
            List<string> specialsThatDiffer = new List<string>();
            MemoBusDownloadWorker worker = new MemoBusDownloadWorker(535);

            string[] specials = iter.getSpecialParameters();
            for (int i = 0; i < specials.Length; i++)
            {
                string special = specials[i];
                if (getParameterValueFromList( special, iter, out int val))
                {
                    // Value throws InvalidOperationException if the special has no register in the
                    // map.
                    int regNum = iter[special].Value;
                    MemoBusUploadDownloadMessage readCurValueFromDriveMessage =
                        new ReadValueParam(regNum, 1);
                    // success is read right after the call, so only a fail callback that has
                    // already run by then stops the upload.
                    bool success = true;
                    worker.TransmitReceiveSingle(
                        readCurValueFromDriveMessage,
                        data =>
                        { //success
                            // The read value is the big-endian 16-bit word at bytes 6 and 7 of the
                            // reply; e.g. bytes 0x01 and 0x2C give 300, which is compared with the
                            // file value.
                            byte[] ary = new byte[] { data[6], data[7] };
                            if (BitConverter.IsLittleEndian)
                            {
                                Array.Reverse(ary);  //drive communicates in network order, swap to native
                            }
                            if (BitConverter.ToUInt16(ary, 0) != val)
                            {
                                specialsThatDiffer.Add(special);
                            }
                        },
                        data =>
                        { //fail
                            // The error code is byte 2 of the failed reply; 0 is passed when the
                            // reply is missing or too short.
                            if (data != null && data.Length >= 3)
                            {
                                warnUserUnableToWrite(data[2], special, regNum, val, iter);
                            }
                            else
                            {
                                warnUserUnableToWrite(0, special, regNum, val, iter);
                            }
                            success = false;
                        });

                    if (!success) return false;
                }
            }

            if (specialsThatDiffer.Count > 0)
            {
                string message = "When changing the parameter";
                if (specialsThatDiffer.Count == 1)
                {
                    message += " \"" + iter.getParamTextFromStandardName(specialsThatDiffer[0]) +
                               "\" ranges and visible parameters may change on the drive. Continue with upload?";
                }
                else
                {
                    message += "s ";
                    for (int i = 0; i < specialsThatDiffer.Count; i++)
                    {
                        message += (i == 0 ? " " : ", ") + "\"" + iter.getParamTextFromStandardName(specialsThatDiffer[i]) +
                                   "\"";
                    }
                    message += "ranges and visible parameters may change on the drive. Continue with upload?";
                }
                // Answering No aborts before anything has been written.
                var result = System.Windows.MessageBox.Show(message, "Parameter Range Change",
                    System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);
                if (result == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }
            }
            //changing a special can change values of ranges and visible params, etc... 
            foreach (string val in specialsThatDiffer)
            {
                if (getParameterValueFromList(val, iter, out int valNum))
                {
                    int regNum = iter[val].Value;
                    WriteValue write = new WriteValue(regNum);

                    int error = TransmitSingleWrite(write, null, regNum, valNum,
                        iter.getParamTextFromStandardName(val) ?? val);
                    // Codes with none of the 0xF00 bits set abort. TransmitSingleWrite adds 3840
                    // (0xF00) to a code ErrorParser rates as a false positive, so e.g. code 2
                    // becomes 3842 and passes as written; 0 means success.
                    if (error != 0 && (error & 0xF00) == 0)
                    {
                        warnUserUnableToWrite(error, val, regNum, valNum, iter);
                        return false;
                    }
                    else
                    {
                        _progress.ParameterCount += 1;
                        _progress.ByteCount += write.Data.Length;
                        // The write is accepted only when the read-back returns the file value; a
                        // mismatch or an error reply aborts.
                        confirmUpload(regNum, val, valNum, out bool changed, out bool errored);

                        if (errored || !changed)
                        {
                            return false;
                        }

                    }
                }
                else {

                    Console.WriteLine("Specified special parameter does not have a value.");
                    System.Windows.MessageBox.Show("Internal error encountered");
                    return false;
                }

                Console.WriteLine("Wrote to parameter: \"" + val + "\"");
            }

            // Commits the special values before the ordinary items are sent, even when no special
            // differed.
            TransmitROMWrite();
            return true;
        }

        /// <summary>
        /// Shows a blocking error dialog for a special that couldn't be read or written. Code 33
        /// triggers an extra read of the register's maximum so the dialog can also show the limit,
        /// and any failure or timeout of that read falls back to the plain message. The code is
        /// formatted in hex, so 33 shows as 21.
        /// </summary>
        private void warnUserUnableToWrite(int errorResponseCode, string special, int regNum, int value, ParamIterator iter)
        {
            Action defaultErrorMessage = () =>
            {
                System.Windows.MessageBox.Show(
                            $"Unable to write critical values to the drive, due to error {errorResponseCode:X} for parameter \"{iter.getParamTextFromStandardName(special)}\" in register {regNum}. The value attempting to be set was {value}",
                                                                "communication error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            };
            if (errorResponseCode == 33) //we attempted to set a value that was greater than the maximum register value... get the max value of the register, and let the user know about it...
            {
                ReadMaxParam msg = new ReadMaxParam(regNum, true);
                MemoBusDownloadWorker maxWorker = new MemoBusDownloadWorker(535);
                try
                {
                    maxWorker.TransmitReceiveSingle(msg,
                                                    data =>
                                                    {
                                                        byte[] ary = new byte[] { data[6], data[7] };
                                                        if (BitConverter.IsLittleEndian)
                                                        {
                                                            Array.Reverse(ary);  //drive communicates in network order, swap to native
                                                        }
                                                        UInt16 max = BitConverter.ToUInt16(ary, 0);
                                                        System.Windows.MessageBox.Show(
                                                                    $"Unable to write critical values to the drive, due to error {errorResponseCode:X} for parameter \"{iter.getParamTextFromStandardName(special)}\" in register {regNum}. The value attempting to be set was {value}, and the max value is {max}",
                                                                                                        "communication error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                                    },
                                                    data =>
                                                    { //fail
                                                        defaultErrorMessage();
                                                    });
                }
                catch (TimeoutException)
                {
                    defaultErrorMessage();
                }
            }
            else
            {
                defaultErrorMessage();
            }
        }

        /// <summary>
        /// Reads the register back and sets changed when it equals compareValue. The for header
        /// runs its body exactly once, since loop is true on entry and false after the first pass.
        /// An error reply rated INFORM or HALT sets errored and shows its message. A mismatch waits
        /// 135 ms and, like a missing reply or a milder error, leaves changed false and shows the
        /// cannot-proceed dialog.
        /// </summary>
        private void confirmUpload(int regNum, string regName, int compareValue, out bool changed, out bool errored)
        {
            changed = false;
            errored = false;
            MemoBusDownloadWorker worker = new MemoBusDownloadWorker(235);

            for (bool loop = true; loop && !changed; loop = false)
            {
                MemoBusUploadDownloadMessage read = new ReadValueParam(regNum, 1);
                byte[] data = null;
                bool recived = false;
                // One handler serves both success and failure, so the reply bytes are inspected
                // below rather than inside the callbacks.
                Action<byte[]> actions = (recivedData) => { data = recivedData; recived = true; };
                worker.TransmitReceiveSingle(read, actions, actions);

                if (recived)
                {
                    // A reply whose second byte is 0xE7 is treated as an error reply and handed to
                    // ErrorParser.
                    if (data[1] == 0xE7)
                    {
                        var msg = ErrorParser.parseError(data, regName);
                        var severity = msg.Item2;
                        if (severity == ErrorParser.Severity.INFORM || severity == ErrorParser.Severity.HALT)
                        {
                            System.Windows.MessageBox.Show($"Unable to write critical values to the drive. {msg.Item3}",
                                "communication error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            errored = true;
                            return;
                        }
                    }
                    else
                    {   //data array -> 0x01, 0x03, Num of data bytes, data[6]+data[7] = read value, CRC bytes x2.
                        byte[] ary = new byte[] { data[6], data[7] };
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(ary);  //drive communicates in network order, swap to native
                        }
                        if (BitConverter.ToUInt16(ary, 0) != compareValue)  //BitConverter.ToUInt16 turns hex into int, no need to convert to hex strings.
                        {
                            System.Threading.Thread.Sleep(135);
                        }
                        else
                        {
                            changed = true;
                        }
                    }
                }
                if (!changed)
                {
                    System.Windows.MessageBox.Show("Unable to update register \"" + regName + "\" and it is not the same as on the drive. cannot safely proced with the upload.");
                }
            }
        }

        /// <summary>
        /// Maps unit codes 0 to 8 to M1000UnitSelection; any other number gives NULL.
        /// </summary>
        private M1000UnitSelection parseUnitSelection(int units)
        {
            M1000UnitSelection Ecase = M1000UnitSelection.NULL;
            switch (units)
            {
                case 0: Ecase = M1000UnitSelection.HZ; break;
                case 1: Ecase = M1000UnitSelection.DEC; break;
                case 2: Ecase = M1000UnitSelection.RMIN; break;
                case 3: Ecase = M1000UnitSelection.USERUNITS; break;
                case 4: Ecase = M1000UnitSelection.MS; break;
                case 5: Ecase = M1000UnitSelection.MSMS2; break;
                case 6: Ecase = M1000UnitSelection.FTMIN; break;
                case 7: Ecase = M1000UnitSelection.CONTRACTMS; break;
                case 8: Ecase = M1000UnitSelection.CONTRACTFPM; break;
            }
            return Ecase;
        }

        /// <summary>
        /// Maps a control-mode code to ControlMode: 0, 2, 3 and 7 have values, while 1 and every
        /// other code give NULL.
        /// </summary>
        private ControlMode parseControlMode(int mode)
        {
            ControlMode Ecase = ControlMode.NULL;
            switch (mode)
            {
                case 2: Ecase = ControlMode.OLV; break;
                case 3: Ecase = ControlMode.CLV; break;
                case 7: Ecase = ControlMode.PM; break;
                case 0: Ecase = ControlMode.Vf; break;
                case 1: break;
            }
            return Ecase;
        }

        /// <summary>
        /// Rewinds the iterator and steps forward until the current parameter's text equals
        /// ParamText in a valid menu. On true the iterator is left on that parameter; on false it
        /// has been run to its end.
        /// </summary>
        private bool ScrollToValidParam(ParamIterator iter, string ParamText)
        {
            iter.resetParams();
            while (iter.hasNext())
            {
                if (iter.getParamText() == ParamText && iter.isInValidMenu())
                {
                    return true;
                }
                iter.nextParam();
            }
            return false;
        }

        /// <summary>
        /// Sends the ROM-write command without reading a reply, pauses 100 ms, then clears the port
        /// buffers, discarding whatever arrived before the next request.
        /// </summary>
        private void TransmitROMWrite()
        {
            WriteROM message = new WriteROM();
            message.appendCRC();
            COMPort.Write(message.Data, 0, message.Data.Length);
            System.Threading.Thread.Sleep(100);
            COMPort.CleanBuffers();
        }


        
        /// <summary>
        /// Writes value to the register in up to three attempts, 40 ms apart, with buffers cleared
        /// between them. A timeout is swallowed on the first two attempts and rethrown on the
        /// third. Returns 0 when a reply arrived; otherwise it returns the drive's error code from
        /// byte 2 of the error reply, plus 3840 for false positives. HALT throws
        /// InvalidDataException, which ends the DoWork run. A reply that is neither valid nor an
        /// error is logged and returns 0.
        /// </summary>
        private int TransmitSingleWrite(WriteValue message, ParItem curItem, int regNum, int value, string registerName)
        { //returns response, less than 0 is an error
            if (registerName == null) { throw new NullReferenceException("registerName cannot be null"); }
            message.setValue(value);
            message.appendCRC();
            int response = 0;
            bool recived = false;
            bool isErrResponse = false;
            byte[] data = null;
            for (int num = 3; num > 0; num--)
            {
                try
                {
                    // After a caught timeout recived keeps its prior value, which is false,
                    // because the loop only continues when nothing was received.
                    recived = COMPort.WriteReadMemobus(message.Data, 0, message.Data.Length, message.ResponseLength, out data, out isErrResponse);
                }
                catch (TimeoutException)
                {
                    if (num == 1) { throw; }
                }
                // A well-formed error reply also ends the retries; only silence or a malformed
                // reply is retried.
                if (recived || isErrResponse) { break; }
                System.Threading.Thread.Sleep(40);
                COMPort.CleanBuffers();
            }

            if (!recived)
            {
                if (isErrResponse)
                {
                    response = data[2];
                    MemoBusDownloadWorker safeWorker = new MemoBusDownloadWorker(535, Drive);
                    var result = ErrorParser.parseError(response, regNum, value, registerName, curItem is ListParItem, safeWorker);
                    switch (result.Item2)
                    {
                        case ErrorParser.Severity.IGNORE: break;
                        case ErrorParser.Severity.FALSE_POSITIVE: LoggedErrors.Add(result.Item3); response += 3840; break; //so we can keep track, and show later if wanted
                        // PAUSE and INFORM keep the raw byte code, which has no 0xF00 bits, so a
                        // special write aborts on them and an ordinary item counts them as errors.
                        case ErrorParser.Severity.PAUSE: System.Threading.Thread.Sleep(100); LoggedErrors.Add(result.Item3); break;
                        case ErrorParser.Severity.INFORM: LoggedErrors.Add(result.Item3); break;
                        case ErrorParser.Severity.HALT: throw new InvalidDataException(result.Item3.ToString());
                    }
                }
                else
                {
                    LoggedErrors.Add(new ErrorString("Recived an invalid response from the drive when uploading \"" + registerName + "\"", null, null, null, null, null));
                }
            }
            return response;
        }

        /// <summary>
        /// Computes the Modbus CRC-16 (start 0xFFFF, reflected polynomial 0xA001) over all but the
        /// last two bytes and compares it with those bytes, low byte first. BitConverter.GetBytes
        /// returns machine byte order, so bytesCRC[0] is the low byte on little-endian machines.
        /// </summary>
        private bool CheckCRC(byte[] data)
        {
            UInt32 CRC = 0xFFFF;

            for (int i = 0; (i < (data.Length - 2)); i++)
            {
                byte b = data[i];
                CRC ^= b;
                for (int j = 0; j < 8; j++)
                {
                    if ((CRC & 0x0001) == 0x0001) { CRC = ((CRC >> 1) ^ 0xA001); }
                    else { CRC >>= 1; }
                }
            }

            byte[] bytesCRC = BitConverter.GetBytes(CRC);
            if (bytesCRC[0] != data[data.Length - 2] || bytesCRC[1] != data[data.Length - 1]) { return false; }
            return true;
        }
    }
}
