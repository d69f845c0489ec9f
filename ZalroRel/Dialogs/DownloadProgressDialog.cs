/*
 * Runs a parameter download on a background worker and reports it in the shared progress window.
 * Two constructor families accept either a DownloadWorker or a MemoBusDownloadWorker; exactly one
 * of the two fields is set, and the worker starts as soon as the dialog is built. Progress events
 * update the summary, byte total, speed and an estimate of seconds left. On completion the outcome
 * becomes the DialogResult and, for errors, a message box; cancelling or closing the window
 * forwards a cancel request to whichever worker is active.
 */
using ParLib.Protocols;
using ParLib.Workers;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace ZalroRel.Dialogs
{
    /// <summary>
    /// Progress dialog for downloading parameters from the drive.
    /// </summary>
    public class DownloadProgressDialog : ProgressDialog
    {
        /// <summary>
        /// Only the field that matches the constructor used is non-null; the cancel handlers test
        /// _worker to choose between the two.
        /// </summary>
        DownloadWorker _worker;
        MemoBusDownloadWorker _mworker;
        /// <summary>
        /// The parameter total used for the per-parameter estimate; -1 means unknown, which makes
        /// the estimate a fixed countdown from _initialEstimateSecs.
        /// </summary>
        int totalToDownload;
        protected Stopwatch _stopWatch;
        protected int _initialEstimateSecs;
        /// <summary>
        /// A running average of seconds per parameter; 0 means no sample has been taken yet.
        /// </summary>
        private double averageSecondsPerParameter = 0;
        public DownloadProgressDialog(DownloadWorker worker, string fileName, string baseName, int initialEstimateSec = 24, bool downloadToVerifyUpload = false)
            : this(worker, initialEstimateSec)
        {
            this.Destination = System.IO.Path.GetFileName(fileName);
            this.DestinationHoverText = fileName;
            this.BaseName = baseName;
            // When the download only checks a pending upload, an explanatory message is shown in
            // the dialog's message field.
            if (downloadToVerifyUpload)
            {
                Message = "In order to ensure parameters are safely uploaded, we are matching them against the current contents of the drive";
                showMessage();
            }

        }
        public DownloadProgressDialog(DownloadWorker worker, int initialEstimateSec = 24) : base("Download Progress", "Downloading parameters") {

            _worker = worker;
            _stopWatch = new Stopwatch();
            _initialEstimateSecs = initialEstimateSec;

            this.Source = COMPort.PortName;

            this.Icon = IconResource.GetImage(IconResource.Download16);
            // The handlers are attached before RunWorkerAsync so that no progress or completion
            // event is missed.
            _worker.ProgressChanged += new ProgressChangedEventHandler(Download_ProgressChanged);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Download_WorkCompleted);
            totalToDownload = -1;
            // The stopwatch starts before the worker so that elapsed time covers the whole
            // download; it feeds both the speed and the estimate.
            _stopWatch.Start();

            _worker.RunWorkerAsync();
        }

        public DownloadProgressDialog(MemoBusDownloadWorker worker, string fileName, string baseName, int initialEstimateSec = 130)
            : this(worker, initialEstimateSec)
        {
            this.Destination = System.IO.Path.GetFileName(fileName);
            this.DestinationHoverText = fileName;
            this.BaseName = baseName;

        }
        public DownloadProgressDialog(MemoBusDownloadWorker worker, int initialEstimateSec = 24) : base("Download Progress", "Downloading parameters")
        {
            _mworker = worker;
            _stopWatch = new Stopwatch();
            _initialEstimateSecs = initialEstimateSec;

            this.Source = COMPort.PortName;

            this.Icon = IconResource.GetImage(IconResource.Download16);
            _mworker.ProgressChanged += new ProgressChangedEventHandler(Download_ProgressChanged);
            _mworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Download_WorkCompleted);
            totalToDownload = -1;
            _stopWatch.Start();

            _mworker.RunWorkerAsync();
        }


        /// <summary>
        /// Requests cancellation from the active worker. BackgroundWorker.CancelAsync only sets a
        /// flag, so the download ends only when the worker sees the request.
        /// </summary>
        protected override void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            if ( _worker == null)
            {
                _mworker.CancelAsync();
            }
            else
            {
                _worker.CancelAsync();
            }
            base.ButtonCancel_Click(sender, e);
        }

        protected override void WindowClose_Click(object sender, CancelEventArgs e)
        {

            if (_worker == null)
            {
                _mworker.CancelAsync();
            }
            else
            {
                _worker.CancelAsync();
            }
            base.WindowClose_Click(sender, e);
        }

        private void Download_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If the window was closed from its title bar, no result is set and no error is shown;
            // the stopwatch is still stopped.
            if (!this.IsWindowCancel)
            {
                // A cancel with no error sets DialogResult to false without a message box; an
                // error chooses the box title by its exception type.
                if (e.Cancelled || e.Error != null)
                {
                    this.DialogResult = false;
                    // Errors of other types are shown under "Error".
                    if (e.Error is System.TimeoutException)
                    {
                        MessageBox.Show(e.Error.Message, "Timeout error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else if (e.Error is System.IO.IOException ||
                        e.Error is System.UnauthorizedAccessException ||
                        e.Error is System.ArgumentOutOfRangeException ||
                        e.Error is System.ArgumentException ||
                        e.Error is System.InvalidOperationException)
                    {
                        MessageBox.Show(e.Error.Message, "IO error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else if (e.Error != null)
                    {
                        MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    this.DialogResult = true;
                }
            }
            _stopWatch.Stop();
        }

        private void Download_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Both worker types must report a DownloadWorker.DownloadProgress as UserState; the
            // as-casts read ParameterCount and ByteCount from it.
            this.Summary = string.Format("Parameters: {0} Bytes: {1}", (e.UserState as DownloadWorker.DownloadProgress).ParameterCount, (e.UserState as DownloadWorker.DownloadProgress).ByteCount);
            // The average speed since the start: for example, 6000 bytes after 4000 ms gives
            // 1500.0 b/s.
            double bytesPerSecond = (e.UserState as DownloadWorker.DownloadProgress).ByteCount / (_stopWatch.ElapsedMilliseconds / 1000d);
            this.Total = string.Format("{0} bytes", (e.UserState as DownloadWorker.DownloadProgress).ByteCount);
            this.Speed = string.Format("{0} b/s", bytesPerSecond.ToString("N1"));
            int etc = 0;
            // With a known total, each sample's seconds per parameter is averaged half-and-half
            // with the previous average, so older samples fade. For example, samples of 0.5 then
            // 0.3 give 0.4, and with 200 parameters left the estimate is 80 seconds.
            if (totalToDownload > 0)
            {
                double secondsPerParameter = _stopWatch.ElapsedMilliseconds / 1000d / (e.UserState as DownloadWorker.DownloadProgress).ParameterCount;
                int parametersToGo = totalToDownload - (int)(e.UserState as DownloadWorker.DownloadProgress).ParameterCount;

                //=seconds to go remaining
                if (averageSecondsPerParameter == 0)
                {
                    averageSecondsPerParameter = secondsPerParameter;
                }
                else
                {
                    averageSecondsPerParameter = (secondsPerParameter + averageSecondsPerParameter) / 2.0d;
                }
                
                etc = (int)(parametersToGo * averageSecondsPerParameter);
            }
            else
            {
                // Without a total, the estimate counts down from the initial value: with 24 and
                // 10.4 s elapsed, 24 - 10 = 14 seconds.
                etc = _initialEstimateSecs - (int)(_stopWatch.ElapsedMilliseconds / 1000);
            }

            // The estimate is clamped so that an overrun shows 0 rather than a negative time.
            if (etc < 0)
            {
                etc = 0;
            }
            this.Estimation = string.Format("{0} seconds (estimated)", etc);
        }


    }
}
