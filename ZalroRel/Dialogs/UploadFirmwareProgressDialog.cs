/*
 * Shows live progress while a firmware upload worker runs in the background, and keeps a countdown
 * of the time left. The constructor fills the labels, hooks the worker's progress and completion
 * events, and starts a stopwatch and the worker, then two one-second timers. Progress reports
 * update the text and store record counts. One timer turns those counts into a seconds-remaining
 * figure, and the other counts it down and formats it. Completion stops the timers and, unless the
 * window itself was cancelled, reports errors and leaves only OK enabled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ParLib.Protocols;
using System.Timers;
using System.IO;
using System.Linq;
using ParLib.Workers;

namespace ZalroRel.Dialogs
{
    /// <summary>
    /// Progress dialog for uploading firmware to the drive.
    /// </summary>
    public class UploadFirmwareProgressDialog : ProgressDialog
    {
        private UploadFirmwareWorker _worker;
        protected System.Diagnostics.Stopwatch _stopWatch;

        protected Timer _estimateTimer;
        protected Timer _estimateCalculateTimer;

        /// <summary>
        /// Set true by a progress report with no bytes; while true, the countdown is neither
        /// decremented nor redisplayed.
        /// </summary>
        public bool EstimateUnknown { get; set; }

        private long TotalRecords { get; set; }
        private long RecordsUploaded { get; set; }
        private long LastRecordsUploaded { get; set; }
        private double SecondsRemaining { get; set; }
        private double CountdownSeconds { get; set; }

        public UploadFirmwareProgressDialog(UploadFirmwareWorker worker) : base("Upload Progress", "Uploading Firmware")
        {
            _worker = worker;
            _stopWatch = new System.Diagnostics.Stopwatch();


            // Ten-minute starting countdown; a computed estimate replaces it only when smaller, or
            // once the countdown is below 30 seconds.
            CountdownSeconds = 600;

            _estimateTimer = new System.Timers.Timer(1000);
            _estimateTimer.Elapsed += new ElapsedEventHandler(_estimateTimer_Elapsed);

            _estimateCalculateTimer = new System.Timers.Timer(1000);
            _estimateCalculateTimer.Elapsed += new ElapsedEventHandler(_estimateCalculateTimer_Elapsed);

            this.Destination = COMPort.PortName;
            this.Source = _worker.Source;
            this.BaseName = System.IO.Path.GetFileName(_worker.Source);
            this.Icon = IconResource.GetImage(IconResource.Firmware16);
            this.IsIndeterminate = false;

            _worker.ProgressChanged += new ProgressChangedEventHandler(Upload_ProgressChanged);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Upload_WorkCompleted);

            _stopWatch.Start();
            _worker.RunWorkerAsync();


            _estimateTimer.Start();
            _estimateCalculateTimer.Start();
        }

        /// <summary>
        /// Records sent since the previous one-second tick act as the rate per second; a stalled
        /// second counts as 1, avoiding division by zero.
        /// </summary>
        protected void _estimateCalculateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            long uploaded = this.RecordsUploaded - LastRecordsUploaded;

            if (uploaded < 1)
                uploaded = 1;

            LastRecordsUploaded = RecordsUploaded;

            long uploadSize = this.TotalRecords - this.RecordsUploaded;

            // Long division truncates. Example: 5000 total, 2000 sent and 1900 at the last tick
            // give 3000 / 100 = 30 seconds. Before any report with bytes both counts are zero,
            // giving 0.
            SecondsRemaining = uploadSize / uploaded;

            // A longer estimate is ignored while the countdown is 30 or more; below that, every
            // new estimate is adopted.
            if (SecondsRemaining < CountdownSeconds || CountdownSeconds < 30)
            {
                CountdownSeconds = SecondsRemaining;
            }
        }

        protected void _estimateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            if (EstimateUnknown)
                return;

            // Taken before the decrement, so the text shows this tick's starting value; the
            // countdown then drops by one and is held at zero.
            TimeSpan countdown = TimeSpan.FromSeconds(CountdownSeconds);

            CountdownSeconds -= 1;

            if (CountdownSeconds < 0)
                CountdownSeconds = 0;

            // Uses the coarsest non-zero unit, e.g. 125 seconds gives "2 mins 5 secs (estimated)";
            // the last format reads only argument 1, the seconds.
            if (countdown.Hours > 0)
            {
                // xx hr xx min  xx sec
                this.Estimation = string.Format("{0} hrs {1} mins {2} secs (estimated)", countdown.Hours, countdown.Minutes, countdown.Seconds);
            }
            else if (countdown.Minutes > 0)
            {
                // xx min xx sec
                this.Estimation = string.Format("{0} mins {1} secs (estimated)", countdown.Minutes, countdown.Seconds);
            }
            else
            {
                // xx sec
                this.Estimation = string.Format("{1} secs (estimated)", countdown.Minutes, countdown.Seconds);
            }
        }

        protected override void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            _worker.CancelAsync();
            base.ButtonCancel_Click(sender, e);
        }

        protected override void WindowClose_Click(object sender, CancelEventArgs e)
        {
            _worker.CancelAsync();
            base.WindowClose_Click(sender, e);
        }

        /// <summary>
        /// A window cancel only stops the timers and returns, leaving the stopwatch running and the
        /// buttons unchanged; every other path ends by enabling OK, stopping timing and writing the
        /// final text.
        /// </summary>
        private void Upload_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // the close event originated from clicking either the Cancel button or the Close ("X") button
            if (this.IsWindowCancel)
            {
                _estimateTimer.Stop();
                _estimateCalculateTimer.Stop();
                return;
            }
            else if (e.Cancelled || e.Error != null) // the user successfully cancelled,(by clicking Cancel on this window) or the error property is not null
            {
                // Setting DialogResult closes a window opened with ShowDialog.
                this.DialogResult = false;

                // show a popup to alert the user to the error
                if (e.Error is System.TimeoutException)
                {
                    System.Windows.MessageBox.Show(e.Error.Message, "Timeout error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (e.Error is System.InvalidOperationException)
                {
                    // This branch comes first, so an InvalidOperationException is shown as
                    // "Unsupported drive" and never reaches the IO error branch.
                    System.Windows.MessageBox.Show(e.Error.Message, "Unsupported drive", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (e.Error is System.IO.IOException || e.Error is System.UnauthorizedAccessException
                                                          || e.Error is System.ArgumentOutOfRangeException || e.Error is System.ArgumentException
                                                          || e.Error is System.InvalidOperationException)
                {
                    System.Windows.MessageBox.Show(e.Error.Message, "IO error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (e.Error != null)
                {
                    System.Windows.MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // make the cancel button unclickable and available to close
            this.OKButton.IsEnabled = true;
            this.CancelButton.IsEnabled = false;

            _stopWatch.Stop();
            _estimateTimer.Stop();
            _estimateCalculateTimer.Stop();

            this.Estimation = "Upload complete";
        }


        private void Upload_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The cast assumes the worker reports an UploadProgress as UserState.
            UploadFirmwareWorker.UploadProgress info =
                (UploadFirmwareWorker.UploadProgress)e.UserState;

            // update progress bar text
            this.Summary = string.Format("Records: {0} of {1}\nSectors erased: {2} of {3}", info.RecordCount,
                info.TotalRecordCount, info.SectorCount, info.TotalSectorCount);

            this.ProgressValue = info.RecordCount;
            this.ProgressBar.Maximum = info.TotalRecordCount;

            if (info.ByteCount > 0)
            {
                // The int cast binds before the division, giving whole elapsed seconds, raised to
                // 1 in the first second to avoid dividing by zero.
                int sec = (int)_stopWatch.ElapsedMilliseconds / 1000;
                if (sec < 1)
                    sec = 1;

                // Average since start: 48000 bytes after 12 seconds gives 4000, shown with one
                // decimal.
                double speed = info.ByteCount / sec; // bytes/s

                this.Total = string.Format("{0} bytes", info.ByteCount);
                this.Speed = string.Format("{0} b/s", speed.ToString("N1"));

                this.TotalRecords = info.TotalRecordCount;
                this.RecordsUploaded = info.RecordCount;
                this.EstimateUnknown = false;
                return;
            }

            // No bytes reported yet marks the estimate unknown.
            this.EstimateUnknown = true;
        }
    }
}
