/*
 * Shows progress for a parameter upload run by one of two worker types. Each constructor keeps its
 * worker in its own field and leaves the other null. It then fills the labels, hooks the progress
 * and completion handlers, and starts a stopwatch and the worker. Progress reports update the
 * counts, speed, a time estimate and the failure count. Completion raises OnCompleted whether the
 * window was cancelled or not; only the normal path reports errors, switches the buttons and may
 * close the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.IO;
using ParLib.Protocols;
using ParLib.Workers;

namespace ZalroRel.Dialogs
{
    /// <summary>
    /// Progress dialog for uploading parameters to the drive.
    /// </summary>
    public class UploadProgressDialog : ProgressDialog
    {
        private UploadWorker _worker;
        private MemoBusUploadWorker _mworker;
        /// <summary>
        /// Set only by the first constructor; the MemoBus constructor leaves it false, so that
        /// dialog never closes itself.
        /// </summary>
        private bool AutoClose;
        
        protected System.Diagnostics.Stopwatch _stopWatch;

        protected int _initialEstimateSecs;

        /// <summary>
        /// Raised once the worker finishes, on success, cancellation or error alike.
        /// </summary>
        public event Action OnCompleted;

        public UploadProgressDialog(UploadWorker worker, bool autoClose) : base("Upload Progress", "Uploading Parameters")
        {
            _worker = worker;
            _stopWatch = new System.Diagnostics.Stopwatch();

            _initialEstimateSecs = 4 * 60; // 4 mins
            AutoClose = autoClose;
            
            
            this.Destination = COMPort.PortName;
            this.Source = _worker.Source;
            this.BaseName = System.IO.Path.GetFileName(_worker.Source);

            
            this.Icon = IconResource.GetImage(IconResource.Upload16);
            this.IsIndeterminate = false;
            _worker.ProgressChanged += new ProgressChangedEventHandler(Upload_ProgressChanged);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Upload_WorkCompleted);

            _stopWatch.Start();
            _worker.RunWorkerAsync();
        }

        public UploadProgressDialog(MemoBusUploadWorker worker) : base("Upload Progress", "Uploading Parameters")
        {
            // Only _mworker is set here; the cancel handlers rely on _worker being null to pick
            // this worker.
            _mworker = worker;
            _stopWatch = new System.Diagnostics.Stopwatch();

            _initialEstimateSecs = 4 * 60; // 4 mins

            this.Destination = COMPort.PortName;
            this.Source = worker.Source;
            this.BaseName = System.IO.Path.GetFileName(worker.Source);

            this.Icon = IconResource.GetImage(IconResource.Upload16);

            this.IsIndeterminate = false;
            worker.ProgressChanged += new ProgressChangedEventHandler(Upload_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Upload_WorkCompleted);

            _stopWatch.Start();
            worker.RunWorkerAsync();
        }

        protected override void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // A null _worker means the MemoBus constructor was used.
            if (_worker == null)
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

        private void Upload_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Stopped first so it halts on every path.
            _stopWatch.Stop();
            // the close event originated from clicking either the Cancel button or the Close ("X") button
            if (this.IsWindowCancel)
            {
                // Update the callback to do work on successful upload, cancelled or not
                if (this.OnCompleted != null)
                {
                    // After a window cancel only the callback runs: no DialogResult, message,
                    // button change or auto-close.
                    this.OnCompleted();
                }
            }
            else
            {                
                if (e.Cancelled || e.Error != null) // the user successfully cancelled,(by clicking Cancel on this window) or the error property is not null
                {
                    // Setting DialogResult closes a window opened with ShowDialog.
                    this.DialogResult = false;

                    // show a popup to alert the user to the error
                    if (e.Error is System.TimeoutException)
                    {
                        System.Windows.MessageBox.Show(e.Error.Message, "Timeout error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else if (e.Error is System.IO.IOException || e.Error is System.UnauthorizedAccessException
                                                              || e.Error is System.ArgumentOutOfRangeException || e.Error is System.ArgumentException
                                                              || e.Error is System.InvalidOperationException)
                    {
                        // InvalidOperationException is grouped here under "IO error".
                        System.Windows.MessageBox.Show(e.Error.Message, "IO error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else if (e.Error != null)
                    {
                        System.Windows.MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                // make the cancel button unclickable and available to close
                this.Estimation = "Upload Complete";
                // OK and Cancel are switched on success, cancellation and error alike.
                this.OKButton.IsEnabled = true;
                this.CancelButton.IsEnabled = false;
            
                // Update the callback to do work on successful upload, cancelled or not
                if (this.OnCompleted != null)
                {
                    this.OnCompleted();
                }

                if (this.AutoClose)
                {
                    // Auto-close runs on every normal completion, successful or not.
                    this.Close();
                }
            }
        }

        private void Upload_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The cast expects UploadWorker.UploadProgress as UserState from both worker types.
            ParLib.Workers.UploadWorker.UploadProgress info =
                (ParLib.Workers.UploadWorker.UploadProgress)e.UserState;

            // update progress bar text
            this.Summary = string.Format("Parameters: {0} of {1}", info.ParameterCount, info.TotalParameterCount);

            this.ProgressValue = info.ParameterCount;
            this.ProgressBar.Maximum = info.TotalParameterCount;

            if (info.ByteCount > 0)
            {
                // The int cast applies before dividing, giving whole elapsed seconds, raised to 1
                // for the first second.
                int sec = (int)_stopWatch.ElapsedMilliseconds / 1000;
                if (sec < 1)
                    sec = 1;

                // Average bytes per second since start, e.g. 48000 bytes after 12 seconds gives
                // 4000.
                double speed = info.ByteCount / sec; // bytes/s

                this.Total = string.Format("{0} bytes", info.ByteCount);
                this.Speed = string.Format("{0} b/s", speed.ToString("N1"));

                long params_done = info.ParameterCount;
                // Raised to 1 before any parameter is done, so the estimate then becomes remaining
                // parameters times elapsed seconds.
                if (params_done < 1)
                    params_done = 1;

                // Remaining parameters times average seconds per parameter, in integer math: 300
                // total, with 60 done after 12 seconds, gives 240 * 12 / 60 = 48.
                long secs_left = (info.TotalParameterCount - info.ParameterCount) * sec / params_done;

                this.Estimation = string.Format("{0} seconds (estimated)", secs_left);
            }

            // The failure text is only written when a report has failures.
            if (info.ErrorCount > 0)
            {
                this.ErrorCount = string.Format("Failed to upload {0} parameters", info.ErrorCount);
            }
        }
    }
}
