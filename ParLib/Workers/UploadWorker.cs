/*
 * Sends a list of parameter items to a drive and has it save them, on a background thread. The
 * items come either from a list given to the constructor or, when only a file path is given, from
 * that file, loaded by BuildQueue when the work starts. Upload_DoWork runs a three-state loop over
 * COMPort: a handshake and download start, one store message per item marked for upload, then a
 * save to flash. A missing reply at any step stops the loop and ends the work with
 * TimeoutException, while a cancellation stops it quietly without the save.
 */
using ParLib.Items;
using ParLib.Protocols;
using ParLib.Protocols.UploadDownload;
using ParLib.Protocols.UploadDownload.Messages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;

#pragma warning disable 0168

namespace ParLib.Workers
{
    public class UploadWorker : BackgroundWorker
    {
        /// <summary>
        /// The instance is shared with progress listeners and updated in place. ParameterCount also
        /// counts skipped items, so it reaches TotalParameterCount on a full run.
        /// </summary>
        public class UploadProgress
        {
            public UploadProgress(long totalParameterCount)
                : this()
            {
                TotalParameterCount = totalParameterCount;
            }

            public UploadProgress()
            {
                ErrorCount = 0;
                ByteCount = 0;
            }

            public long ParameterCount { get; set; }

            public long TotalParameterCount { get; set; }

            public long ByteCount { get; set; }

            public long ErrorCount { get; set; }
        }

        private enum UploadState
        {
            HANDSHAKE,
            STOREITEM,
            SAVE
        }

        public long Timeout { get; set; }
        private string _Source;

        public string Source
        {
            get { return _Source; }
            protected set { _Source = value; }
        }

        private Queue<ParItem> _Items;

        public Queue<ParItem> Items
        {
            get { return _Items; }
            protected set { _Items = value; }
        }

        private volatile bool _running;
        private UploadProgress _progress;

        public UploadWorker(string source) : this(source, -1) { }

        /// <summary>
        /// Leaves Items null, so the file is loaded only when the work runs.
        /// </summary>
        public UploadWorker(string source, long timeout)
        {
            Timeout = timeout;
            Source = source;
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            DoWork += Upload_DoWork;
        }

        public UploadWorker(List<ParItem> items) : this(items, -1) { }

        /// <summary>
        /// Copies the list into a queue in list order; Source stays null.
        /// </summary>
        public UploadWorker(List<ParItem> items, long timeout)
        {
            Timeout = timeout;
            Items = new Queue<ParItem>(items.Count);
            foreach (var item in items)
            {
                Items.Enqueue(item);
            }
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            DoWork += Upload_DoWork;
        }

        /// <summary>
        /// The extension test ignores case, so .PAR and .par both go to OpenLegacyWorker, and any
        /// other extension goes to OpenWorker. The open runs synchronously on the current thread,
        /// and its exceptions, such as for a corrupt file, pass straight up.
        /// </summary>
        public Queue<ParItem> BuildQueue(string source)
        {
            Queue<ParItem> items = new Queue<ParItem>();

            if (Path.GetExtension(source).ToLower() == ".par")
            {
                var worker = new OpenLegacyWorker(source);
                worker.Open_DoWork(null, null);
                foreach (var item in worker.ParxFile.Items)
                {
                    items.Enqueue(item);
                }
            }
            else
            {
                var worker = new OpenWorker(source);
                worker.Open_DoWork(null, null);
                foreach (var item in worker.ParxFile.Items)
                {
                    items.Enqueue(item);
                }
            }

            return items;
        }

        public static string ByteArrayToString(byte[] ba)
        {
            return ByteArrayToString(ba, 0, ba.Length);
        }

        /// <summary>
        /// Gives two lowercase hex digits and a space per byte; for example, {0x01, 0x2C} gives "01
        /// 2c ".
        /// </summary>
        public static string ByteArrayToString(byte[] ba, int offset, int len)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 3);
            for (int i = 0; i < len; i++)
                hex.AppendFormat("{0:x2} ", ba[offset + i]);
            return hex.ToString();
        }

        private void Upload_DoWork(object sender, DoWorkEventArgs e)
        {
            UploadState state = UploadState.HANDSHAKE;
            var iResponse = new UploadDownload();
            UploadDownloadMessage iMessage = null;
            ParItem item;
            int itemCount = 0;
            bool responseOk = true;

            // The upload consumes the queue, so a second run on the same instance finds Items
            // empty and sends no store messages.
            if (Items == null)
            {
                Items = BuildQueue(Source);
            }

            // TotalParameterCount is fixed from the queue length before any item is removed.
            _progress = new UploadProgress(Items.Count);
            _running = true;
            COMPort.CleanBuffers();
            // If the handshake fails, the loop is skipped, and because responseOk is false the
            // method throws after it.
            if (!COMPort.WriteReadJaltadex(new PcHandshake(), iResponse, out iMessage))
            {
                responseOk = false;
                _running = false;
            }
            while (_running)
            {
                // Cancelling breaks out without touching responseOk, so the work ends with neither
                // an exception nor a save.
                if (CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                switch (state)
                {
                    case UploadState.HANDSHAKE:
                        if (!COMPort.WriteReadJaltadex(new PcDownloadStart(), iResponse, out iMessage))
                        {
                            responseOk = false;
                            _running = false;
                        }
                        state = UploadState.STOREITEM;
                        break;
                    case UploadState.STOREITEM:
                        // itemCount stays 0, so this tests whether the queue is empty: each
                        // Dequeue below shortens Items.Count, and once it reaches 0 the save is
                        // requested.
                        if (itemCount >= Items.Count)
                        {
                            if (!COMPort.WriteReadJaltadex(new PcSaveToFlash(), iResponse, out iMessage))
                            {
                                responseOk = false;
                                _running = false;
                            }
                            state = UploadState.SAVE;
                        }
                        else
                        {
                            item = Items.Dequeue();
                            // An item not marked for upload is dequeued and counted but not sent,
                            // and it adds no bytes.
                            if (item.ShouldBeUploaded)
                            {
                                // The menu, submenu, item and type numbers are cast to byte, so
                                // each must fit in 0 to 255 to reach the drive unchanged.
                                var sim = new PcStoreItem((byte)item.MenuNo, (byte)item.SubMenuNo, (byte)item.ItemNo, (byte)item.TypeNo, item.Value);
                                // A failed store stops the loop, so the values already stored are
                                // not followed by a save to flash.
                                if (!COMPort.WriteReadJaltadex(sim, iResponse, out iMessage))
                                {
                                    responseOk = false;
                                    _running = false;
                                }

                                _progress.ParameterCount++;
                                _progress.ByteCount += sim.Data.Length;
                            }
                            else
                            {
                                _progress.ParameterCount++;
                            }

                        }
                        break;

                    // The save was sent in the previous pass; this pass only ends the loop.
                    case UploadState.SAVE:
                        _running = false;
                        break;
                    default:
                        state = UploadState.HANDSHAKE;
                        break;
                }

                ReportProgress(0, _progress);
            }
            if (!responseOk)
            {
                throw new System.TimeoutException("No Response from the drive.");
            }
        }
    }
}
