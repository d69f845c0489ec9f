using System;
using System.ComponentModel;
using System.Windows;
using ParLib.Protocols;
using ParLib.Workers;

namespace ZalroRel.Dialogs
{
    /// <summary>
    /// Progress dialog for comparing a file with the drive before an upload.
    /// </summary>
    public class UploadValidationProgressDialog : ProgressDialog
    {
        private CompareWorker _worker;
        protected System.Diagnostics.Stopwatch _stopWatch;

        protected int _initialEstimateSecs;

        /// <summary>
        /// The worker is started from this constructor, so the handlers are attached before
        /// RunWorkerAsync and no event is raised without a listener.
        /// </summary>
        public UploadValidationProgressDialog(CompareWorker worker) : base("Validation Dialog", "Comparing to Drive")
        {
            _worker = worker;
            _stopWatch = new System.Diagnostics.Stopwatch();

            _initialEstimateSecs = 4 * 60; // 4 mins

            // Only the summary and the progress bar are shown for a comparison.
            this.DetailedView.Visibility = System.Windows.Visibility.Collapsed;
            this.DetailsButton.Visibility = System.Windows.Visibility.Collapsed;
            this.Icon = IconResource.GetImage(IconResource.Upload16);
            this.IsIndeterminate = false;
            _worker.ProgressChanged += new ProgressChangedEventHandler(Upload_ProgressChanged);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Upload_WorkCompleted);

            _stopWatch.Start();
            _worker.RunWorkerAsync();
        }


        protected override void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // This only requests cancellation. BackgroundWorker throws InvalidOperationException
            // here unless WorkerSupportsCancellation is set, and completion still fires
            // afterwards.
            _worker.CancelAsync();
            base.ButtonCancel_Click(sender, e);
        }

        protected override void WindowClose_Click(object sender, CancelEventArgs e)
        {
            _worker.CancelAsync();
            base.WindowClose_Click(sender, e);
        }

        private void Upload_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!this.IsWindowCancel)
            {
                // The window is still open; closing it with "X" leaves DialogResult unset.
                if (e.Cancelled || e.Error != null) // the user successfully cancelled,(by clicking Cancel on this window) or the error property is not null
                {
                    // Setting DialogResult closes a window that was opened with ShowDialog.
                    this.DialogResult = false;

                    // show a popup to alert the user to the error
                    if (e.Error is System.TimeoutException)
                    {
                        // Timeouts get their own caption. The other listed types share "IO error",
                        // and any other error type is shown under "Error".
                        System.Windows.MessageBox.Show(e.Error.Message, "Timeout error", MessageBoxButton.OK, MessageBoxImage.Error);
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
                else
                {
                    // Only a completed comparison ends the dialog with a true result.
                    this.DialogResult = true;
                }
            }

            _stopWatch.Stop();
        }


        private void Upload_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.Summary = "Checking for incompatibilities.";
            // ProgressPercentage is used as the bar value directly, so it is read on a 0 to 100
            // scale.
            this.ProgressValue = e.ProgressPercentage;
        }
    }
}
