/*
 * Shows a local-versus-remote comparison before an upload, with mismatch counts per category and
 * GOOD/BAD labels for drive type, version and units. Each count setter recomputes the CountErrors
 * total and raises PropertyChanged, and each local/remote setter re-evaluates the status label for
 * its pair. The window is its own DataContext, so XAML bindings read these properties directly.
 * The yes, continue and cancel texts come in two modes: a blocking mode that hides the Yes button
 * because values are out of range, and an ask mode that offers to continue. Button clicks set
 * DialogResult, which is true only for Yes, and close the window.
 */
using System.ComponentModel;
using System.Media;
using System.Windows;
using System.Windows.Media;

namespace ZalroRel.Dialogs
{
    /// <summary>
    /// Interaction logic for CompareOutputDialog.xaml
    /// </summary>
    public partial class CompareOutputDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// These are plain auto-properties, so changing them directly raises no notification; after
        /// construction, change them through setYesVisibility, which notifies all three.
        /// </summary>
        public Visibility yesEnabled { get; set; }
        public string continueText { get; set; }
        public string cancelText { get; set; }
        /// <summary>
        /// The text and colour written to a status label; GOOD pairs with green and BAD with red.
        /// </summary>
        private static readonly string STATUS_GOOD = "GOOD";
        private static readonly string STATUS_BAD = "BAD";
        private static readonly Brush BRUSH_GOOD = Brushes.Green;
        private static readonly Brush BRUSH_BAD = Brushes.Red;

        private int _CountBelowMinimum = 0;
        /// <summary>
        /// Setting any of the six count properties updates CountErrors before it notifies its own
        /// name, so a binding on CountErrors already sees the new total. For example, 2 below
        /// minimum and 3 missing give a CountErrors of 5.
        /// </summary>
        public int CountBelowMinimum
        {
            get { return _CountBelowMinimum; }
            set { _CountBelowMinimum = value; UpdateErrorCount(); NotifyPropertyChanged("CountBelowMinimum"); }
        }

        private int _CountAboveMaximum = 0;
        public int CountAboveMaximum
        {
            get { return _CountAboveMaximum; }
            set { _CountAboveMaximum = value; UpdateErrorCount(); NotifyPropertyChanged("CountAboveMaximum"); }
        }

        private int _CountDifferentListOptions = 0;
        public int CountDifferentListOptions
        {

            get { return _CountDifferentListOptions; }
            set { _CountDifferentListOptions = value; UpdateErrorCount(); NotifyPropertyChanged("CountDifferentListOptions"); }
        }

        private int _CountMissingParameters = 0;
        public int CountMissingParameters
        {
            get { return _CountMissingParameters; }
            set { _CountMissingParameters = value; UpdateErrorCount(); NotifyPropertyChanged("CountMissingParameters"); }
        }

        private int _CountParametersOutOfOrder = 0;
        public int CountParametersOutOfOrder
        {
            get { return _CountParametersOutOfOrder; }
            set { _CountParametersOutOfOrder = value; UpdateErrorCount(); NotifyPropertyChanged("CountParametersOutOfOrder"); }
        }
        private int _CountLogicFunctionsMissing = 0;
        public int CountLogicFunctionsMissing
        {
            get { return _CountLogicFunctionsMissing; }
            set { _CountLogicFunctionsMissing = value; UpdateErrorCount(); NotifyPropertyChanged("CountLogicFunctionsMissing"); }
        }

        private int _CountErrors = 0;
        public int CountErrors
        {
            get { return _CountErrors; }
            // Only this class and its subclasses can set the total; here it is set only from
            // UpdateErrorCount.
            protected set { _CountErrors = value; NotifyPropertyChanged("CountErrors"); }
        }

        /// <summary>
        /// When false, the Update...Status methods leave the three status labels untouched so a
        /// caller can set them by hand. The constructor sets it to true.
        /// </summary>
        public bool AutoSetStatus { get; set; }

        private string _LocalDriveType = null;
        /// <summary>
        /// Each local/remote setter notifies and then recomputes the label for its pair. That label
        /// is a XAML control created by InitializeComponent, so these setters should run only after
        /// construction. Two nulls compare equal and give GOOD; a null against a value gives BAD.
        /// </summary>
        public string LocalDriveType
        {
            get { return _LocalDriveType; }
            set { _LocalDriveType = value; NotifyPropertyChanged("LocalDriveType"); UpdateDriveTypeStatus(); }
        }

        private string _RemoteDriveType = null;
        public string RemoteDriveType
        {
            get { return _RemoteDriveType; }
            set { _RemoteDriveType = value; NotifyPropertyChanged("RemoteDriveType"); UpdateDriveTypeStatus(); }
        }

        private string _LocalVersion = null;
        public string LocalVersion
        {
            get { return _LocalVersion; }
            set { _LocalVersion = value; NotifyPropertyChanged("LocalVersion"); UpdateVersionStatus(); }
        }

        private string _RemoteVersion = null;
        public string RemoteVersion
        {
            get { return _RemoteVersion; }
            set { _RemoteVersion = value; NotifyPropertyChanged("RemoteVersion"); UpdateVersionStatus(); }
        }

        private string _LocalUnits = null;
        public string LocalUnits
        {
            get { return _LocalUnits; }
            set { _LocalUnits = value; NotifyPropertyChanged("LocalUnits"); UpdateUnitsStatus(); }
        }

        private string _RemoteUnits = null;
        public string RemoteUnits
        {
            get { return _RemoteUnits; }
            set { _RemoteUnits = value; NotifyPropertyChanged("RemoteUnits"); UpdateUnitsStatus(); }
        }

        /// <summary>
        /// Switches between the blocking mode and the ask mode after construction and raises
        /// PropertyChanged for all three fields so bound controls refresh. Passing true hides Yes
        /// and turns Cancel into Ok.
        /// </summary>
        public void setYesVisibility(bool disableYes)
        {
            if (disableYes)
            {
                this.yesEnabled = Visibility.Collapsed;
                this.continueText = "The file being uploaded has parameters that are set to a" +
                    " value outside of the range available on this drive. Please correct the" +
                    " values to be within range and upload again.";
                this.cancelText = "Ok";
            }
            else
            {
                this.yesEnabled = Visibility.Visible;
                this.continueText = "Would you like to continue with the upload anyway?";
                this.cancelText = "Cancel";
            }
            this.NotifyPropertyChanged("yesEnabled");
            this.NotifyPropertyChanged("continueText");
            this.NotifyPropertyChanged("cancelText");
        }

        public CompareOutputDialog(bool disableYes = false)
        {
            this.AutoSetStatus = true;

            // Binding the window to itself lets XAML read properties such as yesEnabled and the
            // counts without a separate view model.
            this.DataContext = this;
            // The mode texts are set before InitializeComponent, so the first binding pass already
            // reads them and no notification is needed here.
            if (disableYes)
            {
                this.yesEnabled = Visibility.Collapsed;
                this.continueText = "The file being uploaded has parameters that are set to a" +
                    " value outside of the range available on this drive. Please correct the" +
                    " values to be within range and upload again.";
                this.cancelText = "Ok";
            }
            else
            {
                this.yesEnabled = Visibility.Visible;
                this.continueText = "Would you like to continue with the upload anyway?";
                this.cancelText = "Cancel";
            }
            InitializeComponent();
        }

        void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // On a window shown with ShowDialog, setting DialogResult ends the dialog and hands
            // this value to the caller.
            this.DialogResult = true;
            this.Close();
        }

        void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        protected void UpdateErrorCount()
        {
            // The sum of the six category counts; for example, 1 above maximum, 2 out of order and
            // 4 missing logic functions give 7.
            this.CountErrors = this.CountAboveMaximum + this.CountBelowMinimum +
                 this.CountDifferentListOptions + this.CountMissingParameters +
                 this.CountParametersOutOfOrder + this.CountLogicFunctionsMissing;
        }

        protected void UpdateDriveTypeStatus()
        {
            if (AutoSetStatus)
            {
                if (this.LocalDriveType == this.RemoteDriveType)
                {
                    DriveTypeStatus.Content = STATUS_GOOD;
                    DriveTypeStatus.Foreground = BRUSH_GOOD;
                }
                else
                {
                    DriveTypeStatus.Content = STATUS_BAD;
                    DriveTypeStatus.Foreground = BRUSH_BAD;
                }
            }
        }

        protected void UpdateVersionStatus()
        {
            if (AutoSetStatus)
            {
                if (this.LocalVersion == this.RemoteVersion)
                {
                    VersionStatus.Content = STATUS_GOOD;
                    VersionStatus.Foreground = BRUSH_GOOD;
                }
                else
                {
                    VersionStatus.Content = STATUS_BAD;
                    VersionStatus.Foreground = BRUSH_BAD;
                }
            }
        }

        protected void UpdateUnitsStatus()
        {
            if (AutoSetStatus)
            {
                if (this.LocalUnits == this.RemoteUnits)
                {
                    UnitsStatus.Content = STATUS_GOOD;
                    UnitsStatus.Foreground = BRUSH_GOOD;
                }
                else
                {
                    UnitsStatus.Content = STATUS_BAD;
                    UnitsStatus.Foreground = BRUSH_BAD;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local before the null check, so a subscriber removed between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }
}
