/*
 * A generic progress window whose text fields are bindable properties raising PropertyChanged,
 * while ProgressValue and IsIndeterminate pass straight through to the ProgressBar control. Cancel
 * and window-close only record flags: IsCancelled for both, and IsWindowCancel for close only.
 * Derived dialogs override the virtual handlers to stop their own work and then call the base.
 * Callers that poll can read OnProgressCancel, and a details checkbox switches between the summary
 * and detailed views.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ZalroRel.Dialogs
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _message;
        public string Message
        {
            get { return _message; }
            set { _message = value; OnPropertyChanged("Message"); }
        }

        private string _Estimation;
        public string Estimation
        {
            get { return _Estimation; }
            set { _Estimation = value; OnPropertyChanged("Estimation"); }
        }

        private string _Header;
        public string Header
        {
            get { return _Header; }
            set { _Header = value; OnPropertyChanged("Header"); }
        }

        private string errorCount;
        public string ErrorCount
        {
            get { return errorCount; }
            set { errorCount = value; OnPropertyChanged("ErrorCount"); }
        }

        private string _Summary;
        public string Summary
        {
            get { return this._Summary; }
            set { this._Summary = value; this.OnPropertyChanged("Summary"); }
        }

        private string _BaseName;
        public string BaseName
        {
            get { return this._BaseName; }
            set { this._BaseName = value; this.OnPropertyChanged("BaseName"); }
        }

        private string _Source;
        public string Source
        {
            get { return this._Source; }
            set { this._Source = value; this.OnPropertyChanged("Source"); }
        }

        private string _Destination;
        public string Destination
        {
            get { return this._Destination; }
            set { this._Destination = value; this.OnPropertyChanged("Destination"); }
        }

        private string _DestinationHoverText;
        public string DestinationHoverText
        {
            get { return this._DestinationHoverText; }
            set { this._DestinationHoverText = value; this.OnPropertyChanged("DestinationHoverText"); }
        }

        private string _Total;
        public string Total
        {
            get { return this._Total; }
            set { this._Total = value; this.OnPropertyChanged("Total"); }
        }

        private string _Speed;
        public string Speed
        {
            get { return this._Speed; }
            set { this._Speed = value; this.OnPropertyChanged("Speed"); }
        }

        /// <summary>
        /// Raises no change notification; it reads and writes the ProgressBar created by
        /// InitializeComponent, so use it only after construction.
        /// </summary>
        public double ProgressValue
        {
            get { return this.ProgressBar.Value; }
            set { this.ProgressBar.Value = value; }
        }

        public bool IsIndeterminate
        {
            get { return this.ProgressBar.IsIndeterminate; }
            set { this.ProgressBar.IsIndeterminate = value; }
        }

        /// <summary>
        /// Set by both the Cancel button and closing the window; once true, it is never reset.
        /// </summary>
        public bool IsCancelled { get; private set; }

        private bool _isWindowCancel = false;
        /// <summary>
        /// True only when the window itself was closed, which lets a derived class tell a title-bar
        /// close apart from the Cancel button.
        /// </summary>
        protected bool IsWindowCancel
        {
            get { return this._isWindowCancel; }

            private set { _isWindowCancel = value; }
        }


        public ProgressDialog() : this("Progress Dialog", "") { }

        public ProgressDialog(string title) : this(title, "") { }

        public ProgressDialog(string title, string header)
        {
            // InitializeComponent must run first because IsIndeterminate writes to the ProgressBar
            // it creates; the bar stays indeterminate until a caller sets a value.
            this.InitializeComponent();
            this.Title = title;
            this.Header = header;
            this.IsIndeterminate = true;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        protected virtual void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // On a window shown with ShowDialog, setting DialogResult closes it with a true
            // result.
            this.DialogResult = true;
        }

        protected virtual void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = true;
        }

        /// <summary>
        /// Takes CancelEventArgs like a Closing handler; e.Cancel is not set, so the close goes
        /// ahead.
        /// </summary>
        protected virtual void WindowClose_Click(object sender, CancelEventArgs e)
        {
            _isWindowCancel = true;
            IsCancelled = true;
        }

        private void ButtonDetails_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            // Checked shows the detailed view and offers "Fewer details"; unchecked restores the
            // summary.
            checkbox.Content = checkbox.IsChecked.Value ? "Fewer details" : "More details";
            SummaryView.Visibility = checkbox.IsChecked.Value ? Visibility.Collapsed : Visibility.Visible;
            DetailedView.Visibility = checkbox.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
        }

        public void showMessage()
        {
            // The message field stays hidden until this is called.
            MessageField.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Maps the cancel flag to an integer, 1 once cancelled and 0 otherwise, for callers that
        /// expect a numeric status.
        /// </summary>
        public int OnProgressCancel()
        {
            if (IsCancelled)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
