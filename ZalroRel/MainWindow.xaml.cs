/*
 * Hosts parameter files in closable ribbon tabs and runs the serial work with a connected drive:
 * download, upload, compare and firmware flashing. Device-change events, the port drop-down and
 * startup start a background port scan whose results reach Ports on the UI thread. The ribbon's
 * drive actions start through ConnectToDrive, which detects the drive type, rebuilds the Drives
 * candidates and then runs the action on the UI thread. Opened files arrive in ParFile_Opened,
 * which builds the tab and records the file in OpenedParFiles, OpenedParFilesMenu and
 * OpenedParFilesMap; closing a tab removes it from all three. Ribbon enabled states are computed
 * properties that bindings re-read after each NotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.IO;
using System.Management;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using ParLib;
using ParLib.Items;
using ParLib.Drives;
using ZalroRel.Dialogs;
using ZalroRel.Hooks;
using ZalroRel.ViewModels;
using ZalroRel.Exporters;
using ZalroRel.View;
using ZalroRel.View.Builders;
using System.Collections;
using ParLib.Workers;
using ParLib.Compare.Results;
using ParLib.Protocols;
using System.Windows.Controls.Ribbon;
using MessageBox = System.Windows.MessageBox; //Disambiguate this shit
using Newtonsoft.Json;
using System.Reflection;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;
using ZalroRel.Models;

namespace ZalroRel
{
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Routed commands handled by the CanExecute_ and Executed_ methods of the same name below;
        /// as static fields they are shared by every instance of the window.
        /// </summary>
        public static RoutedCommand RunQuickSave = new RoutedCommand();
        public static RoutedCommand FocusFilterCommand = new RoutedCommand();
        public static RoutedCommand ShowHelpCommand = new RoutedCommand();

        /// <summary>
        /// Each mutex is tried with WaitOne(0), which returns at once rather than waiting; the
        /// dialog is shown only when the take succeeds, and the mutex is released once the dialog
        /// closes.
        /// </summary>
        private Mutex DetectionErrorDialogMutex = new Mutex();
        private Mutex CommErrorDialogMutex = new Mutex();

        /// <summary>
        /// A port scan fills NewListUnderConstruction from the detector's events; on completion it
        /// becomes NewList, and ComPortRefreshed stays set until RefreshComPortGUIList copies it
        /// into Ports. NewListKey guards that hand-over, and DetectorKey guards the check-and-start
        /// of the detector.
        /// </summary>
        private List<COMPortView> NewList = new List<COMPortView>();
        private object NewListKey = new object();
        private object DetectorKey = new object();
        private bool ComPortRefreshed = false;
        private List<COMPortView> NewListUnderConstruction = new List<COMPortView>();
        /// <summary>
        /// Started on the first rescan and restarted on each later one; its elapsed time enforces
        /// the 500 ms gap between rescans in _COMPortWatcher_EventArrived.
        /// </summary>
        private Stopwatch detecterTimeFilter = new Stopwatch();

        /// <summary>
        /// Expanded once from %LOCALAPPDATA%, so it names a file under the current user's local
        /// profile; the recent-file list is read from it at startup and written back as JSON when
        /// the window closes.
        /// </summary>
        private readonly string RecentFilesLocation = Environment.ExpandEnvironmentVariables(@"%LOCALAPPDATA%/jaltadex/zalrorel/recentFiles");
        public ObservableCollection<RecentFileMetaData> MostRecentFiles { get; private set; } = new ObservableCollection<RecentFileMetaData>();

        private FlowDocumentReader viewer = new FlowDocumentReader();
        public const string NO_COM = "None";

        private ICommand compareTabButtonSelect;
        private COMPortView _SelectedPort = null;
        private int count = 0;
        public bool badComPort = false;
        private bool connectingToDrive = false;
        public bool downloadQueued = false;
        private DriveView _SelectedDrive = null;
        private EDriveType _currentDriveType = EDriveType.ANY;
        private string _driveVersion = "";
        public bool isNetworkingUIEnabled = false;
        private bool advancedUser = false;
        /// <summary>
        /// Backing brush for MenuBrush; assigning AdvancedUser replaces it with red.
        /// </summary>
        private Brush menuBrush = new SolidColorBrush(Color.FromArgb(255, 17, 78, 175));
        private bool _IsQuickSaveEnabled = false;

        private SerialPortDetector _Detector = null;
        private ManagementEventWatcher _COMPortWatcher = null;

        /// <summary>
        /// The local file waiting to be uploaded while the drive's temporary download opens.
        /// compare_OpenTempFileFromDrive sets it and callback_TempFileOpened reads it, because the
        /// Opened callback only receives the temporary file.
        /// </summary>
        private ParFile FileToUpload;

        public MainWindow()
        {
            // These collections exist before InitializeComponent, and DataContext is set after it,
            // so markup bindings that resolve against this window find them already created.
            Ports = new ObservableCollection<COMPortView>();
            OpenedParFiles = new ObservableCollection<ParFile>();
            OpenedParFiles.CollectionChanged += OpenedParFiles_CollectionChanged;
            OpenedParFilesMenu = new ObservableCollection<Tuple<string, string>>();
            OpenedParFilesMap = new Dictionary<string, ParFile>();
            Drives = new ObservableCollection<DriveView>();

            InitializeComponent();

            DataContext = this;

            //Load user last settings
            this.Top = ZalroRel.Properties.Settings.Default.Top;
            this.Left = ZalroRel.Properties.Settings.Default.Left;
            this.Height = ZalroRel.Properties.Settings.Default.Height;
            this.Width = ZalroRel.Properties.Settings.Default.Width;

            // When the window was saved maximized, the bounds just read are its restore bounds
            // (see RibbonWindow_Closing), so the maximized state is applied on top of them.
            if (ZalroRel.Properties.Settings.Default.Maximized)
            {           
                this.WindowState = System.Windows.WindowState.Maximized;
            }

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            versionString = string.Format("{0}", version);
            Title = string.Format("{0} {1}.{2}", Title, version.Major, version.Minor);

            ((INotifyCollectionChanged)Tabs.Items).CollectionChanged += CleanupParfile;
            // SelectionChanged also bubbles up here from selectors inside the tabs;
            // Tabs_SelectionChanged tells the two apart by e.Source.
            Tabs.SelectionChanged += Tabs_SelectionChanged;

            // WMI raises Win32_DeviceChangeEvent on device changes. The handler runs on a WMI
            // thread, not the UI thread, which is why it takes locks and marshals UI work to the
            // dispatcher.
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent");
            _COMPortWatcher = new ManagementEventWatcher(query);
            _COMPortWatcher.EventArrived += _COMPortWatcher_EventArrived;
            _COMPortWatcher.Start();

            // An initial scan runs at startup: Detected adds each port it finds and Completed
            // publishes the finished list. Later scans reuse this same worker through
            // _COMPortWatcher_EventArrived.
            _Detector = new SerialPortDetector();
            _Detector.Detected += detector_Detected;
            _Detector.Completed += _Detector_Completed;
            _Detector.RunWorkerAsync();

            EnableNetworkUICapabilities(true);

            // With auto-connect on, a rescan reselects the port whose name matches
            // PreviousSelectedPort (see detector_Detected).
            AllowAutoConnect = true;

            // Loading replaces MostRecentFiles with the saved list and drops entries whose files
            // no longer exist.
            LoadRecentFilesFile();
        }

        /// <summary>
        /// Adding or removing an open file changes AllowUploadCurrent, IsSaveAsEnabled and the
        /// compare buttons, so their bindings are told to re-read them.
        /// </summary>
        private void OpenedParFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsComparisonAllowed();
            IsSaveEnabled();
        }

        public void EnableNetworkUICapabilities(bool enable)
        {
            IsNetworkingUIEnabled = enable;
        }

        /// <summary>
        /// Has the same effect as EnableNetworkUICapabilities: switchingToTab is not read, and the
        /// setter of IsNetworkingUIEnabled notifies the dependent Allow properties.
        /// </summary>
        public void EnableParameterNetworkUICapabilites(bool enable, bool switchingToTab = false)
        {
            IsNetworkingUIEnabled = enable;
        }

        /// <summary>
        /// Parameter tabs hold a UserControl wrapping a ParFileViewModel, while comparison tabs
        /// hold a ParFileComparison directly, so only the first shape counts here.
        /// </summary>
        public bool IsCurrentTabParameterFile
        {
            get
            {
                var selectedTab = this.Tabs.SelectedContent as UserControl;

                return selectedTab != null && selectedTab.Content is ParFileViewModel;
            }
        }

        /// <summary>
        /// SelectionChanged bubbles, so it also arrives from selectors inside a tab; e.Source
        /// separates the tab control's own change from those. In both cases the quick-save flag
        /// follows the IsModified of the file now shown.
        /// </summary>
        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source is TabControl)
            {
                if (e.AddedItems.Count > 0)
                {
                    // Tab items are ClosableTab instances, so the first added item is the tab
                    // being switched to.
                    var tabContent = (e.AddedItems[0] as ClosableTab).Content as UserControl;
                    if (tabContent != null && tabContent.Content is ParFileViewModel)
                    {
                        var fileView = tabContent.Content as ParFileViewModel;
                        IsQuickSaveEnabled = fileView.ParFile.IsModified;
                        //Allow networking capabilities here
                        if (IsNetworkingUIEnabled)
                        {
                            EnableParameterNetworkUICapabilites(true, true);
                        }
                    }
                    else
                    {
                        EnableParameterNetworkUICapabilites(true, false);
                    }
                }
                else
                {
                    // No added item means the selection was cleared, for example when the last tab
                    // goes, so there is nothing left to quick-save.
                    IsQuickSaveEnabled = false;
                }
                e.Handled = true;
            }
            else
            {
                // A change bubbling from inside a tab: when it comes from a tab's UserControl
                // holding a file, the quick-save flag is refreshed from that file.
                var tabContent = e.Source as UserControl;
                if (tabContent is UserControl)
                {
                    var fileView = tabContent.Content as ParFileViewModel;
                    if (fileView != null)
                    {
                        IsQuickSaveEnabled = fileView.ParFile.IsModified;
                        e.Handled = true;
                        if (IsNetworkingUIEnabled)
                        {
                            EnableParameterNetworkUICapabilites(true, false);
                        }
                    }
                    else
                    {
                        EnableParameterNetworkUICapabilites(isNetworkingUIEnabled);
                    }
                }
                else
                {
                    EnableParameterNetworkUICapabilites(isNetworkingUIEnabled);
                }
            }
            // Runs on every path, because the selected tab decides the compare, print and upload
            // buttons.
            IsComparisonAllowed();
        }

        /// <summary>
        /// Dragging starts as soon as the mouse moves over a tab with the left button held, and
        /// carries the tab itself as the drag data that TabItem_Drop reads.
        /// </summary>
        private void TabItem_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var item = e.Source as ClosableTab;
            if (item == null) return;
            if (System.Windows.Input.Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
            {
                DragDrop.DoDragDrop(item, item, DragDropEffects.All);
            }
        }

        /// <summary>
        /// Dropping a tab on another swaps their positions. Dragging A onto C in [A, B, C] gives
        /// indices 0 and 2; removing A and inserting it at 2 gives [B, C, A], then removing C and
        /// inserting it at 0 gives [C, B, A]. The same steps swap neighbours too.
        /// </summary>
        private void TabItem_Drop(object sender, System.Windows.DragEventArgs e)
        {
            ClosableTab item = e.Source as ClosableTab;
            ClosableTab dragged = e.Data.GetData(typeof(ClosableTab)) as ClosableTab;
            // A drop on the header text reports the ClosableHeader as the source, so the tab is
            // taken from its parent.
            if (e.Source is ClosableHeader)
            {
                item = (e.Source as ClosableHeader).Parent as ClosableTab;
            }
            if (item == null || dragged == null) return;
            if (!item.Equals(dragged))
            {
                int indexDragged = Tabs.Items.IndexOf(dragged);
                int indexTarget = Tabs.Items.IndexOf(item);
                Tabs.Items.Remove(dragged);
                Tabs.Items.Insert(indexTarget, dragged);
                Tabs.Items.Remove(item);
                Tabs.Items.Insert(indexDragged, item);
            }
        }

        /// <summary>
        /// Runs for any property change of a port view and acts only while that port is selected.
        /// Reselecting the current SelectedPort goes through the setter's toggle rule, which clears
        /// the selection, and forgets PreviousSelectedPort so later rescans stop reselecting it.
        /// Any other port becomes SelectedPort, and its name is kept for auto-reconnect.
        /// </summary>
        private void SelectedPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var port = sender as COMPortView;
            if (port.IsSelected)
            {
                if (port == SelectedPort)
                {
                    SelectedPort = port;
                    PreviousSelectedPort = null;
                }
                else
                {
                    // A fresh view from a rescan that carries the current port's name leaves the
                    // existing SelectedPort object in place; RefreshComPortGUIList then shows that
                    // object in its slot.
                    if (this.SelectedPort?.Name != port?.Name)
                    {
                        SelectedPort = port;
                    }
                    PreviousSelectedPort = port.Name;
                }

            }
        }

        /// <summary>
        /// Deselection never clears SelectedDrive, because only a selected view is assigned and the
        /// setter ignores null.
        /// </summary>
        private void SelectedDrive_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var drive = sender as DriveView;
            if (drive.IsSelected)
            {
                SelectedDrive = drive;
            }
        }
        /// <summary>
        /// Rebuilds the drive candidates from the flags in currentDriveType, one view per set flag,
        /// then selects a lone candidate automatically or reports a failed detection. Old views are
        /// deselected first; this does not reset SelectedDrive, which keeps the previous view until
        /// a new one is selected.
        /// </summary>
        private void PopulateDrives()
        {
            foreach (DriveView drive in Drives)
                drive.IsSelected = false;
            Drives.Clear();
            if ((currentDriveType & EDriveType.M1000) == EDriveType.M1000)
            {
                var view = new DriveView(new M1000(), "M1000");
                view.PropertyChanged += SelectedDrive_PropertyChanged;
                Drives.Add(view);
            }
            if ((currentDriveType & EDriveType.QUATTRO) == EDriveType.QUATTRO)
            {
                var view = new DriveView(new Quattro(), "Quattro");
                view.PropertyChanged += SelectedDrive_PropertyChanged;
                Drives.Add(view);
            }
            if ((currentDriveType & EDriveType.HPV600) == EDriveType.HPV600)
            {
                var view = new DriveView(new Hpv600(), "Hpv600");
                view.PropertyChanged += SelectedDrive_PropertyChanged;
                Drives.Add(view);
            }
            if ((currentDriveType & EDriveType.HPV1000) == EDriveType.HPV1000)
            {
                var view = new DriveView(new HPV1000(), "Hpv1000");
                view.PropertyChanged += SelectedDrive_PropertyChanged;
                Drives.Add(view);
            }

            if ((currentDriveType & EDriveType.HPV900S1) == EDriveType.HPV900S1)
            {
                var view = new DriveView(new Hpv900S1(), "Hpv900S1");
                view.PropertyChanged += SelectedDrive_PropertyChanged;
                Drives.Add(view);
            }
            if ((currentDriveType & EDriveType.HPV900S2) == EDriveType.HPV900S2)
            {
                var view = new DriveView(new Hpv900S2(), "Hpv900S2");
                view.PropertyChanged += SelectedDrive_PropertyChanged;
                Drives.Add(view);
            }

            // The programming-mode flags reuse the Quattro and Hpv900S2 drive classes under their
            // own labels; the action methods test those modes through currentDriveType, not
            // through the drive view.
            if ((currentDriveType & EDriveType.QUATTRO_IN_PROGRAMMING_MODE) == EDriveType.QUATTRO_IN_PROGRAMMING_MODE)
            {
                var view = new DriveView(new Quattro(), "Quattro in programming mode");
                view.PropertyChanged += SelectedDrive_PropertyChanged;
                Drives.Add(view);
            }

            if ((currentDriveType & EDriveType.HPV_IN_PROGRAMMING_MODE) == EDriveType.HPV_IN_PROGRAMMING_MODE)
            {
                var view = new DriveView(new Hpv900S2(), "HPV in programming mode");
                view.PropertyChanged += SelectedDrive_PropertyChanged;
                Drives.Add(view);
            }

            NotifyPropertyChanged("Drives");

            // A single candidate is selected automatically, and SelectedDrive_PropertyChanged then
            // makes it SelectedDrive; with several candidates the user must choose. A detection of
            // only M1000, for example, yields one view that is selected at once.
            if (currentDriveType != EDriveType.NONE && currentDriveType != EDriveType.COMM_ERROR)
            {
                if (Drives.Count == 1)
                {
                    foreach (DriveView drive in this.Drives)
                    {
                        drive.IsSelected = true;
                    }
                }
            }
            else if (currentDriveType != EDriveType.COMM_ERROR)
            {
                // NONE shows the detection error box and COMM_ERROR shows a port error below; both
                // are modal on the UI thread, so the thread that set currentDriveType waits until
                // they are closed.
                if (DetectionErrorDialogMutex.WaitOne(0))
                {
                    DetectionErrorBox box = new DetectionErrorBox();
                    box.ShowDialog();
                    DetectionErrorDialogMutex.ReleaseMutex();
                }
            }
            else
            {
                if (CommErrorDialogMutex.WaitOne(0))
                {
                    MessageBox.Show("Unable to open COM port, is it being used by another application?",
                        "COM error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    CommErrorDialogMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Handles both WMI device events and manual calls from the port drop-down, which pass
        /// false as sender and null arguments. For a WMI event whose EventType is 3 the selection
        /// is cleared on the UI thread; a null e skips this check.
        /// </summary>
        private void _COMPortWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (e != null && e.NewEvent != null && (ushort)e.NewEvent.Properties["EventType"].Value == 3)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    SelectedPort = null;
                }));
            }

            // Rescans only when the detector is idle and at least 500 ms have passed since the
            // last rescan, or on the very first call. A burst of device-change events then starts
            // one scan, and events arriving during a scan are dropped. The events arrive on several
            // threads, so the check and the start are made under one lock.
            lock (DetectorKey)
            {
                if (!_Detector.IsBusy)
                {
                    if (detecterTimeFilter.ElapsedMilliseconds > 500 || !detecterTimeFilter.IsRunning)
                    {
                        if (detecterTimeFilter.IsRunning)
                        {
                            detecterTimeFilter.Restart();
                        }
                        else
                        {
                            detecterTimeFilter.Start();
                        }

                        //This line is important we need a new list to be objects
                        //With no reference to the original list because we want to clean up the GUI list
                        NewListUnderConstruction = new List<COMPortView>();

                        // WMI events carry the watcher as sender, so a rescan they start clears
                        // SelectedPort; the drop-down passes false to rescan without dropping the
                        // user's choice.
                        if ((sender is bool && ((bool)sender) == true) || !(sender is bool))
                        {
                            SelectedPort = null;
                        }

                        _Detector.RunWorkerAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Raised once per port found, off the UI thread. The view is built here, and the list add
        /// and any auto-reselect run on the dispatcher. Setting IsSelected raises PropertyChanged,
        /// so SelectedPort_PropertyChanged makes the matching port SelectedPort again after the
        /// rescan cleared it.
        /// </summary>
        private void detector_Detected(object sender, SerialPortDetectedEventArgs e)
        {
            var port = new COMPortView(e.Port, e.Description);
            port.PropertyChanged += SelectedPort_PropertyChanged;
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                NewListUnderConstruction.Add(port);

                if (AllowAutoConnect && PreviousSelectedPort != null && PreviousSelectedPort == port.Name)
                {
                    port.IsSelected = true;
                }
            }));
        }

        /// <summary>
        /// Publishes the finished scan: NewList takes the new list under NewListKey, and
        /// ComPortRefreshed marks it as pending. While the drop-down is open the visible list is
        /// left alone, and the pending list is applied by a later RefreshComPortGUIList.
        /// </summary>
        private void _Detector_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (NewListKey)
            {
                NewList = NewListUnderConstruction;
                ComPortRefreshed = true;

                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (!this.PortSelectButton.IsDropDownOpen)
                    {
                        this.RefreshComPortGUIList();
                    }
                }));
            }
        }

        /// <summary>
        /// Replaces Ports with NewList once per completed scan. A new view whose name equals
        /// SelectedPort's is swapped for the SelectedPort object, so the selected entry stays the
        /// same instance. With SelectedPort COM3 and a scan of COM1 and COM3, Ports becomes the new
        /// COM1 view and the old COM3 object.
        /// </summary>
        private void RefreshComPortGUIList()
        {
            if (ComPortRefreshed)
            {
                // Cleared before copying, so each finished scan is applied once; a later scan sets
                // it again.
                ComPortRefreshed = false;
                lock (NewListKey)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.Ports.Clear();
                        this.NewList.ForEach(delegate (COMPortView port)
                        {
                            if (port.Name == this.SelectedPort?.Name)
                            {
                                port = this.SelectedPort;
                            }

                            this.Ports.Add(port);
                        });
                    }));
                }
            }
        }

        /// <summary>
        /// Exports the selected parameter tab as HTML. IOException and ObjectDisposedException from
        /// writing become a message box, and other system exceptions propagate.
        /// </summary>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            UserControl selectedTab = this.Tabs.SelectedContent as UserControl;

            if (selectedTab != null && selectedTab.Content is ParFileViewModel)
            {
                SaveFileDialog htmlDialog = new SaveFileDialog();
                htmlDialog.DefaultExt = ".html";
                htmlDialog.Title = "Export HTML Dialog";
                htmlDialog.Filter = "HTML files (*.html)|*.html|All files (*.*)|*.*";

                ParFileViewModel par = selectedTab.Content as ParFileViewModel;

                // An empty file name is treated like a cancelled dialog.
                if ((bool)htmlDialog.ShowDialog() && !htmlDialog.FileName.Equals(""))
                {
                    try
                    {
                        using (var writer = new StreamWriter(htmlDialog.FileName))
                        {
                            IExporter exporter = new HtmlExporter(writer) { FilePath = htmlDialog.FileName };
                            exporter.Export(par.ParFile);
                        }
                    }
                    catch (SystemException exception)
                    {
                        if (exception is IOException || exception is ObjectDisposedException)
                        {
                            MessageBox.Show("An error occoured exporting the file.");
                        }
                        else
                        {
                            throw exception;
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Builds a flow document for a parameter file and shows it in a modal preview window. The
        /// document holds a firmware line that joins the drive name and version with no separator,
        /// the print time in the current culture's general date-time format, and then the file's
        /// full menu tree.
        /// </summary>
        private void PrintPreview(ParFile par)
        {
            var viewer = new FlowDocumentScrollViewer();
            var builder = new ParDocumentBuilder(par);

            builder.appendText(string.Format("Firmware version: {0}{1}", par.Drive.Name, par.Drive.Version));
            builder.appendText(string.Format("Printed on {0}", DateTime.Now.ToString("G")));

            var menu = MenuFactory.Create(par);
            menu.BuildMenuStructure();
            menu.AllowParameterInMenu = true;
            menu.PopulateMenu(par.Parx);
            builder.appendMenu(menu.Root);

            viewer.Document = builder.Document;

            var preview = new PrintPreviewWindow();
            preview.Content.Content = viewer;

            preview.ShowDialog();
        }
        /// <summary>
        /// Prints a comparison. Every result with differences goes through AppendIfDifferent,
        /// matching results appear only when the comparison's SHOW_ALL option is selected, and the
        /// summary is set after all results.
        /// </summary>
        private void PrintPreview(ParFileComparison diff)
        {
            if (diff == null)
            {
                return;
            }
            var viewer = new FlowDocumentScrollViewer();
            var builder = new ParDiffDocumentBuilder(diff.LeftParFile, diff.RightParFile);

            builder.AppendLabels();
            foreach (var result in diff.DiffResults)
            {
                if (result.HasDifferences)
                {
                    builder.AppendIfDifferent(result);
                }
                else if (diff.SHOW_ALL.IsSelected)
                {
                    builder.Append(result);
                }
            }

            builder.SetSummaryInfo();

            viewer.Document = builder.Document;

            var preview = new PrintPreviewWindow();
            preview.Content.Content = viewer;

            preview.ShowDialog();
        }

        /// <summary>
        /// A parameter tab prints its file; any other selected tab prints only when its content is
        /// a ParFileComparison.
        /// </summary>
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            UserControl selectedTab = this.Tabs.SelectedContent as UserControl;

            if (selectedTab != null && selectedTab.Content is ParFileViewModel)
            {
                ParFileViewModel vm = selectedTab.Content as ParFileViewModel;
                PrintPreview(vm.ParFile);
            }
            else
            {
                ParFileComparison comparison = this.Tabs.SelectedContent as ParFileComparison;
                if (comparison != null)
                {
                    PrintPreview(comparison);
                }
            }

        }

        /// <summary>
        /// Closes the first tab showing path and returns true when the caller must stop. With
        /// saveas false the normal save prompt runs, and Cancel keeps the tab. With saveas true the
        /// file is about to be overwritten: Yes saves it elsewhere and reopens the copy, No
        /// discards it, and Cancel or closing the box stops. Each branch breaks right after acting,
        /// so the loop never continues over Tabs.Items after a tab may have gone.
        /// </summary>
        public bool CloseTabsWithFilePath(string path, bool saveas = false)
        {
            bool PreventClosing = false;
            foreach (ClosableTab tab in this.Tabs.Items)
            {
                var control = tab.Content as UserControl;
                if (control != null)
                {
                    ParFileViewModel vm = control.Content as ParFileViewModel;
                    if (vm != null && path == vm.ParFile.Path)
                    {
                        if (!saveas)
                        {
                            bool Cancel = false;
                            ParFileClosing(vm.ParFile, out Cancel);
                            if (Cancel)
                            {
                                PreventClosing = true;
                                break;
                            }
                            else
                            {
                                // Both calls are needed: the tab's own handler takes the tab out,
                                // then CloseButton_Click updates the file lists and titles and
                                // closes the file.
                                tab.CloseButton_Click(null, null);
                                CloseButton_Click(null, null, vm.ParFile);
                                break;
                            }

                        }
                        else
                        {
                            var result = MessageBox.Show("You have made changes to the Par File \"" + vm.ParFile.Path + "\" and it is about to be overwritten. Do you wish to save it to a different location?", "Overwrite Changes",
                                MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                            switch (result)
                            {
                                case MessageBoxResult.Yes:
                                    PromptUserToSave(true, vm);
                                    tab.CloseButton_Click(null, null);
                                    CloseButton_Click(null, null, vm.ParFile);
                                    break;
                                case MessageBoxResult.No:
                                    tab.CloseButton_Click(null, null);
                                    CloseButton_Click(null, null, vm.ParFile);
                                    break;
                                case MessageBoxResult.Cancel:
                                    PreventClosing = true;
                                    break;
                                default:
                                    PreventClosing = true;
                                    break;
                            }
                            break;
                        }

                    }
                }
            }
            return PreventClosing;
        }

        /// <summary>
        /// Records the path in the recent list before any check. It then closes any tab already
        /// showing the same full path through the normal save prompt, so a reopened file replaces
        /// its old tab; cancelling that prompt keeps the old tab and opens nothing. Only .par and
        /// .parx files are opened, compared after lowercasing, so "A.PARX" qualifies; the tab
        /// itself is built in ParFile_Opened.
        /// </summary>
        public void Open(string file, bool addToRecentFilesList = true)
        {
            if (addToRecentFilesList)
            {
                AddFileToRecentList(file);
            }

            if (file == null)
            {
                return;
            }


            var extension = Path.GetExtension(file).ToLower();

            if (CloseTabsWithFilePath(Path.GetFullPath(file), false)) { return; }

            if (extension == ".parx" || extension == ".par")
            {
                var par = new ParFile(file, PostParFileOpenHooks);
                par.Closing += this.ParFile_Closing;
                par.Opened += this.ParFile_Opened;
                par.Open();
            }
        }

        /// <summary>
        /// The dialog allows several files, and each chosen file is opened in turn.
        /// </summary>
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog parOpenFileDialog = DialogFactory.createParOpenFileDialog();
            if (parOpenFileDialog.ShowDialog() == true)
            {
                foreach (string path in parOpenFileDialog.FileNames)
                {
                    this.Open(path);
                }
            }
        }

        /// <summary>
        /// Asks to save only a modified file that the user has not already declined. No sets
        /// noSave, so later close calls skip the question. Cancel sets both Cancel and
        /// PreventWindowFromClosing, which RibbonWindow_Closing reads to stop the window from
        /// closing. Cancel is the box's default button.
        /// </summary>
        private void ParFileClosing(ParFile file, out bool Cancel)
        {
            Cancel = false;
            if (file.IsModified && !file.noSave)
            {
                // Configure the message box to be displayed
                string messageBoxText = "Do you want to save your changes to " + Path.GetFileName(file.Path) + "?";
                string caption = "Jaltadex";
                MessageBoxButton button = MessageBoxButton.YesNoCancel;
                MessageBoxImage icon = MessageBoxImage.Exclamation;

                // Show message box
                MessageBoxResult result = MessageBox.Show(messageBoxText, caption, button, icon, MessageBoxResult.Cancel);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // A .par is saved as quick save saves it, through Save As on the file's
                        // own tab, so it stays as it was; cancelling that prompt keeps it open.
                        if (Path.GetExtension(file.Path).ToLower() == ".par")
                        {
                            // PromptUserToSave works on the selected tab, so the tab holding this
                            // file is selected first.
                            Tabs.SelectedItem = Tabs.Items.OfType<ClosableTab>().FirstOrDefault(t => ((t.Content as UserControl)?.Content as ParFileViewModel)?.ParFile == file);
                            // A dismissed Save As dialog cancels both this close and any window
                            // close in progress.
                            Cancel = PreventWindowFromClosing = !PromptUserToSave();
                        }
                        else
                            file.Save();
                        break;
                    case MessageBoxResult.No:
                        file.noSave = true;
                        break;
                    case MessageBoxResult.Cancel:
                        Cancel = true;
                        PreventWindowFromClosing = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Passes the ParFile Closing event to ParFileClosing and returns its Cancel through the
        /// event args.
        /// </summary>
        private void ParFile_Closing(ParFileEventArgs e)
        {
            bool Cancel;
            ParFileClosing(e.ParFile, out Cancel);
            e.Cancel = Cancel;
        }

        /// <summary>
        /// Builds the tab for a freshly opened file. The view model takes the HPV1000 menu setting
        /// when it is constructed, so changing that setting affects only files opened later. An
        /// unknown or unsupported drive stops here, before any list or tab changes.
        /// </summary>
        private void ParFile_Opened(ParFile par)
        {
            ParFileViewModel vm;

            vm = new ParFileViewModel(AllowHPV1000StandardMenu);
            try
            {
                vm.ParFile = par;
            }
            catch (UnknownDriveException ex)
            {
                MessageBox.Show(string.Format("{0}\n\nParameter file may be corrupt.", ex.Message), "Open Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            catch (UnsupportedDriveException ex)
            {
                MessageBox.Show(string.Format("{0}\n\nParameter file may be corrupt.", ex.Message), "Open Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The same ParFile object is registered only once; a second Opened for it still gets a
            // new tab, but no new list entry and no new edit handlers.
            if (!OpenedParFiles.Contains(par))
            {
                OpenedParFiles.Add(par);
                AddToOpenedParFileList(OpenedParFiles.Last());
                // An edit enables Save and Ctrl+S; the flags cleared by ParFile.Save do not.
                foreach (var item in par.Parameters)
                    item.PropertyChanged += (s, a) => { if (a.PropertyName == "IsModified" && item.IsModified) IsQuickSaveEnabled = true; };
            }

            // Parameter tabs wrap the view model in a UserControl; IsCurrentTabParameterFile and
            // the other tab checks rely on this shape.
            var control = new UserControl { Content = vm };

            var tab = new ClosableTab();
            ((ClosableHeader)tab.Header).Title = Path.GetFileName(par.Path);
            ((ClosableHeader)tab.Header).CloseButton.Click += (object sender, RoutedEventArgs e) =>
            {
                bool Cancel;
                ParFileClosing(par, out Cancel);
                if (!Cancel)
                {
                    // The tab leaves the list first, so the retitling no longer counts it.
                    tab.CloseButton_Click(sender, e);
                    CloseButton_Click(sender, e, par);
                }
            };
            tab.Content = control;

            // Finds open tabs whose title ends with this file's name, including titles already
            // widened with folders. Opening C:\b\f.par while C:\a\f.par shows "f.par" groups both
            // tabs, and FixDuplicateFileNames retitles them "a\f.par" and "b\f.par".
            var rex = new Regex(Regex.Escape(Path.GetFileName(par.Path)) + "$");
            var changedTabs = new List<ClosableTab>() { };
            var needsFixed = false;

            // Make a list of all the tabs that contain a name that is similar to the one
            // we are about to open.
            // in order to dynamically update the filenames in the tabs.
            foreach (ClosableTab otherTab in this.Tabs.Items)
            {
                var controlInTab = otherTab.Content as UserControl;

                if (controlInTab != null)
                {
                    var filevm = controlInTab.Content as ParFileViewModel;

                    if (filevm != null)
                    {
                        // The same path is already open in another tab, so the group is dropped
                        // and the new tab keeps its bare file name.
                        if (par.Path == filevm.ParFile.Path)
                        {
                            needsFixed = false;
                            break;
                        }

                        if (rex.IsMatch(((ClosableHeader)otherTab.Header).Title))
                        {
                            changedTabs.Add(otherTab);
                            needsFixed = true;
                        }
                    }
                }
            }

            if (needsFixed)
            {
                // The new tab joins its group and gets its title before it enters Tabs.Items.
                changedTabs.Add(tab);
                FixDuplicateFileNames(changedTabs);
            }
            Tabs.Items.Add(tab);
            this.SelectedTab = tab;
            IsComparisonAllowed();

            // A new file can enable upload and compare-with-drive, so their flags are refreshed
            // when networking is on.
            if (IsNetworkingUIEnabled)
            {
                EnableParameterNetworkUICapabilites(true);
                NotifyPropertyChanged("AllowUploadCurrent");
            }
        }

        /// <summary>
        /// Returns true as soon as one pair of distinct tabs in the list has the same title. Every
        /// tab passed in must hold a parameter view model, as the casts assume.
        /// </summary>
        private bool checkForDuplicates(IEnumerable<ClosableTab> listNames)
        {
            foreach (ClosableTab name in listNames)
            {
                foreach (ClosableTab otherName in listNames)
                {
                    // As for the menu names, a clash is the same title with a different full path.
                    if (((ClosableHeader)name.Header).Title == ((ClosableHeader)otherName.Header).Title && !name.Equals(otherName)
                        && ((name.Content as UserControl).Content as ParFileViewModel).ParFile.Path != ((otherName.Content as UserControl).Content as ParFileViewModel).ParFile.Path)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retitles a group of tabs that share a file name, using the fewest trailing folders that
        /// tell them apart. A lone tab goes back to one level, its bare file name, so C:\a\f.par
        /// becomes "f.par".
        /// </summary>
        private void FixDuplicateFileNames(List<ClosableTab> toUpdate)
        {

            if (toUpdate.Count == 1)
            {
                var singleTab = toUpdate[0];
                ((ClosableHeader)singleTab.Header).Title = this.showOneMoreDirectory(((singleTab.Content as UserControl).Content as ParFileViewModel).ParFile.Path, 1);
                return;
            }

            bool anyDuplicates = true;
            int NumOfParents = 2;

            // Each pass adds one more parent folder to every title in the group until no two
            // titles match. Starting at 2, "x\f.par" and "y\f.par" become distinct on the first
            // pass. Tabs with the same full path never count as duplicates, so they cannot keep the
            // loop running.
            while (anyDuplicates)
            {
                foreach (var tab in toUpdate)
                {
                    ((ClosableHeader)tab.Header).Title = showOneMoreDirectory(((tab.Content as UserControl).Content as ParFileViewModel).ParFile.Path, NumOfParents);
                }
                // Once NumOfParents exceeds a path's depth, showOneMoreDirectory returns the whole
                // path, so distinct paths end up with distinct titles and the loop stops.
                anyDuplicates = this.checkForDuplicates(toUpdate);
                NumOfParents++;
            }
        }

        /// <summary>
        /// Counts every visual below v, not counting v itself. A root with child A, which has child
        /// B, gives 2: A is reached with 1 and B with 2, and each call returns the last running
        /// total.
        /// </summary>
        public static int GetVisualTreeComplexity(Visual v)
        {
            return GetVisualTreeComplexity(v, 0);
        }

        private static int GetVisualTreeComplexity(Visual visual, int complexity)
        {
            int descendentComplexity = complexity;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                descendentComplexity = GetVisualTreeComplexity(
                    (Visual)VisualTreeHelper.GetChild(visual, i),
                    descendentComplexity + 1);
            }
            return descendentComplexity;
        }

        /// <summary>
        /// Undoes ParFile_Opened for a closed tab. It drops the file from the menu, the map and
        /// OpenedParFiles, retitles the remaining tabs that share its name, refreshes the button
        /// flags, and closes the file last. When only one namesake remains, FixDuplicateFileNames
        /// gives it its bare name back.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e, ParFile par)
        {
            RemoveFromOpenedParFileList(par);
            OpenedParFiles.Remove(par);
            var rex = new Regex(Regex.Escape(Path.GetFileName(par.Path)) + "$");
            var changedTabs = new List<ClosableTab>() { };
            var needsFixed = false;
            foreach (ClosableTab tab in this.Tabs.Items)
            {
                var control = tab.Content as UserControl;
                if (control != null && control.Content is ParFileViewModel)
                {
                    if (rex.IsMatch(((ClosableHeader)tab.Header).Title))
                    {
                        changedTabs.Add(tab);
                        needsFixed = true;
                    }
                }
            }

            if (needsFixed)
            {
                FixDuplicateFileNames(changedTabs);
            }

            // With no files left, the upload and compare buttons must turn off, so their flags are
            // re-read.
            if (OpenedParFiles.Count == 0)
            {
                NotifyPropertyChanged("AllowUploadCurrent");
                this.IsComparisonAllowed();
                EnableParameterNetworkUICapabilites(isNetworkingUIEnabled);
            }

            if (OpenedParFiles.Count <= 1)
            {
                this.IsComparisonAllowed();
            }
            par.Close();
        }

        private void CleanupParfile(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is ClosableTab && e.Action == NotifyCollectionChangedAction.Remove)
            {
                ((sender as ClosableTab).Content as ParFileViewModel).ParFile.Close();
            }
        }

        /// <summary>
        /// Shows Save As for the selected parameter tab and saves view, or that tab's file when
        /// view is null, on a SaveWorker. The worker carries the file's drive, items and creation
        /// metadata, along with this build's versionString. Returns true once the dialog is
        /// accepted, before the save finishes. With openAfterSave the saved copy opens in a new tab
        /// when the worker completes. Nothing happens unless the selected tab holds a parameter
        /// file, even when view is given.
        /// </summary>
        private bool PromptUserToSave(bool openAfterSave = false, ParFileViewModel view = null)
        {
            UserControl selectedTab = this.Tabs.SelectedContent as UserControl;

            if (selectedTab != null)
            {
                ParFileViewModel vm = selectedTab.Content as ParFileViewModel;
                if (vm != null)
                {
                    if (view == null)
                    {
                        view = vm;
                    }
                    var saveParFileDialog = DialogFactory.createParSaveFileDialog();
                    if (saveParFileDialog.ShowDialog() == true)
                    {
                        var saver = new SaveWorker(view.ParFile.Drive, view.ParFile.Items, saveParFileDialog.FileName, versionString, view.ParFile.OriginalZalroRelVersion, view.ParFile.TimeCreated, view.ParFile.DBVersionHash, view.ParFile.DBVersionNumber);
                        saver.RunWorkerAsync();

                        if (openAfterSave)
                        {
                            saver.RunWorkerCompleted += this.Saver_RunWorkerCompleted;
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Save As replaces the tab: the original file leaves OpenedParFiles and the selected tab
        /// is removed, while the saved copy opens through Saver_RunWorkerCompleted.
        /// </summary>
        private void SaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            if (PromptUserToSave(true))
            {
                UserControl selectedTab = this.Tabs.SelectedContent as UserControl;

                if (selectedTab != null)
                {
                    ParFileViewModel vm = selectedTab.Content as ParFileViewModel;

                    if (vm != null)
                    {
                        var par = vm.ParFile;

                        if (par != null)
                        {
                            OpenedParFiles.Remove(par);
                        }

                        Tabs.Items.RemoveAt(Tabs.SelectedIndex);
                    }

                }
            }
        }

        /// <summary>
        /// Quick save is available while the shown file has unsaved edits, as tracked in
        /// IsQuickSaveEnabled.
        /// </summary>
        private void CanExecute_RunQuickSave(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsQuickSaveEnabled;
        }

        private void Executed_RunQuickSave(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            QuickRibbonButtonSave_Click(sender, e);
        }

        /// <summary>
        /// Closes the shared COM port, then detects the drive and runs DownloadFromDrive on the UI
        /// thread; its true return makes ConnectToDrive close the port afterwards.
        /// </summary>
        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            EnableNetworkUICapabilities(false);
            COMPort.Close();
            ConnectToDrive(() => DownloadFromDrive(), null, false);
        }

        /// <summary>
        /// Asks for a destination, closes or saves any tab already showing it, downloads the
        /// drive's parameters with a modal progress dialog, saves them, and reopens the result in a
        /// tab. Every path returns true, so ConnectToDrive closes the port and re-enables the UI
        /// after this returns.
        /// </summary>
        private bool DownloadFromDrive()
        {
            if ((currentDriveType & EDriveType.QUATTRO_IN_PROGRAMMING_MODE) == EDriveType.QUATTRO_IN_PROGRAMMING_MODE || (currentDriveType & EDriveType.HPV_IN_PROGRAMMING_MODE) == EDriveType.HPV_IN_PROGRAMMING_MODE)
            {
                MessageBox.Show("The connected drive is currently in programming mode.", "Drive Mode", MessageBoxButton.OK, MessageBoxImage.Hand);
                return true;
            }

            EnableNetworkUICapabilities(false);
            SaveFileDialog saveDialog = DialogFactory.createParSaveFileDialog();
            if (saveDialog.ShowDialog() != true)
            {
                return true;
            }

            // The destination may be an open file with unsaved edits; CloseTabsWithFilePath in
            // overwrite mode lets the user save it elsewhere first or stop the download.
            if (CloseTabsWithFilePath(saveDialog.FileName, true))
            {
                return true;
            }

            // M1000 and HPV1000 use the MemoBus downloader with a database version. Other drives
            // use the classic downloader. As in DownloadTempFile, the choice follows the detected
            // type: only an exact M1000 or HPV1000 detection, whose single candidate is then the
            // selected drive, takes the MemoBus path.
            if (currentDriveType == EDriveType.M1000 || currentDriveType == EDriveType.HPV1000)
            {
                var downloader = new MemoBusDownloadWorker(2000, SelectedDrive.Drive);
                var progressDialog = new DownloadProgressDialog(downloader, saveDialog.FileName, Path.GetFileName(saveDialog.FileName), 150);
                if (progressDialog.ShowDialog() == true)
                {
                    string dbVersion, dbRevision;
                    downloader.GetDatabaseVersion(out dbVersion, out dbRevision);
                    // The MemoBus save records the database version and revision read from the
                    // drive; the classic save below passes none.
                    BackgroundWorker saver = new SaveWorker(downloader.Drive, downloader.Parameters, saveDialog.FileName, versionString, null, null, dbVersion, dbRevision);
                    saver.RunWorkerCompleted += this.Saver_RunWorkerCompleted;
                    saver.RunWorkerAsync();
                }
            }
            else
            {
                var downloader = new DownloadWorker(2000, false);
                var progressDialog = new DownloadProgressDialog(downloader, saveDialog.FileName, Path.GetFileName(saveDialog.FileName), 24, false);
                if (progressDialog.ShowDialog() == true)
                {
                    BackgroundWorker saver = new SaveWorker(downloader.Drive, downloader.Items, saveDialog.FileName, versionString, null, null, null, null);
                    saver.RunWorkerCompleted += this.Saver_RunWorkerCompleted;
                    saver.RunWorkerAsync();
                }
            }

            return true;
        }

        private void Saver_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var saver = sender as SaveWorker;
            // A failed save is reported, and the destination is not reopened as if it were saved.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Save Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (saver != null)
            {
                // The reopened file uses the same hooks and the same Closing and Opened handlers
                // as Open, so it becomes an ordinary tab.
                var par = new ParFile(saver.Destination, PostParFileOpenHooks, true);
                par.Closing += this.ParFile_Closing;
                par.Opened += this.ParFile_Opened;
                par.Open();
            }
        }

        /// <summary>
        /// Follows the same pattern as DownloadButton_Click. Once past the programming-mode check,
        /// UploadFileToDrive returns false, which leaves the port open for the upload that
        /// continues in callbacks.
        /// </summary>
        private void UploadButton_Click(object sender, RoutedEventArgs e)
        {
            EnableNetworkUICapabilities(false);
            COMPort.Close();
            ConnectToDrive(() => UploadFileToDrive(), null, false);
        }

        /// <summary>
        /// Uploads a file picked from disk. A chosen file clears enableOnExit, because the rest
        /// continues in callbacks that re-enable the UI themselves. The direct path serves the
        /// upload-without-download setting and drive views labelled M1000 or Hpv1000, matching the
        /// labels in PopulateDrives. Other drives go through a download and a comparison first.
        /// </summary>
        private bool UploadFileToDrive()
        {
            if ((currentDriveType & EDriveType.QUATTRO_IN_PROGRAMMING_MODE) == EDriveType.QUATTRO_IN_PROGRAMMING_MODE || (currentDriveType & EDriveType.HPV_IN_PROGRAMMING_MODE) == EDriveType.HPV_IN_PROGRAMMING_MODE)
            {
                MessageBox.Show("The connected drive is currently in programming mode.", "Drive Mode", MessageBoxButton.OK, MessageBoxImage.Hand);
                return true;
            }

            EnableNetworkUICapabilities(false);
            bool enableOnExit = true;
            try
            {
                OpenFileDialog openDialog = DialogFactory.createParOpenFileDialog();
                if (openDialog.ShowDialog() == true)
                {
                    enableOnExit = false;
                    if (AllowUploadWithoutDownload || SelectedDrive.Name == "M1000" || SelectedDrive.Name == "Hpv1000")
                    {
                        var par = new ParFile(openDialog.FileName, false);
                        par.Opened += file =>
                        {
                            callback_UploadParameters(file);
                            COMPort.Close();
                        };
                        par.OpenWorkerFailed += () =>
                        {
                            EnableNetworkUICapabilities(true);
                            COMPort.Close();
                        };
                        par.Open();
                    }
                    else
                    {
                        DownloadFileBeforeUpload(new ParFile(openDialog.FileName));
                    }
                }
            }
            finally
            {
                if (enableOnExit)
                {
                    EnableNetworkUICapabilities(true);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false after the blocking out-of-range notice. For an open file the check runs
        /// now; otherwise it runs from the Opened event once the file is loaded.
        /// </summary>
        private bool ValidateParametersInRange(ParFile toUpload)
        {
            bool allInRange = true;
            Action CheckInRange = () =>
            {
                // For non-Ixbeza files, out-of-range values block the upload; the user cannot go
                // on past this box.
                if (!toUpload.AllAreValid && MessageBox.Show("The current file has some values that are out of range and cannot be safely uploaded.", "Upload Out of range Dialog", MessageBoxButton.OK, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
                {
                    EnableNetworkUICapabilities(true);
                    allInRange = false;
                }
            };

            if (toUpload.IsOpen)
            {
                CheckInRange();
            }
            else
            {
                toUpload.ForView = false;
                toUpload.Opened += par => CheckInRange();
                toUpload.Open();
            }
            return allInRange;
        }

        private void UploadCurrentButton_Click(object sender, RoutedEventArgs e)
        {
            EnableNetworkUICapabilities(false);
            COMPort.Close();
            ConnectToDrive(() => UploadCurrentToDrive(), null, false);
        }

        /// <summary>
        /// Uploads the file in the selected tab. Non-Ixbeza files must pass the range check, and
        /// unsaved edits trigger the save prompt loop. The upload then goes direct or through a
        /// download and a comparison.
        /// </summary>
        private bool UploadCurrentToDrive()
        {
            if ((currentDriveType & EDriveType.QUATTRO_IN_PROGRAMMING_MODE) == EDriveType.QUATTRO_IN_PROGRAMMING_MODE || (currentDriveType & EDriveType.HPV_IN_PROGRAMMING_MODE) == EDriveType.HPV_IN_PROGRAMMING_MODE)
            {
                MessageBox.Show("The connected drive is currently in programming mode.", "Drive Mode", MessageBoxButton.OK, MessageBoxImage.Hand);
                return true;
            }

            EnableNetworkUICapabilities(false);
            bool enableOnExit = true;
            try
            {
                if (IsCurrentTabParameterFile)
                {
                    bool promptToSave = true;
                    var vm = (this.Tabs.SelectedContent as UserControl).Content as ParFileViewModel;
                    if (!vm.ParFile.Drive.IsIxbeza && !ValidateParametersInRange(vm.ParFile))
                    {
                        return true;
                    }

                    // Loops until the user answers No, cancels, or completes a Save As; Yes
                    // followed by a dismissed Save As dialog asks again. After a successful save
                    // the current tab is removed, since the saved copy opens in its own tab. vm
                    // still holds the in-memory file, so those same values are uploaded.
                    while (IsQuickSaveEnabled && promptToSave)
                    {
                        var result = MessageBox.Show("The current file has not been saved, would you like to Save it before uploading?", "Upload Confirmation Dialog", MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk);
                        switch (result)
                        {
                            case MessageBoxResult.OK:
                            case MessageBoxResult.Yes:
                                promptToSave = !PromptUserToSave(true);
                                if (!promptToSave)
                                {
                                    UserControl selectedTab = this.Tabs.SelectedContent as UserControl;
                                    if (selectedTab != null && selectedTab.Content is ParFileViewModel)
                                    {
                                        Tabs.Items.RemoveAt(Tabs.SelectedIndex);
                                    }
                                }
                                break;
                            case MessageBoxResult.Cancel:
                                EnableNetworkUICapabilities(true);
                                return true;
                            case MessageBoxResult.No:
                                promptToSave = false;
                                break;
                        }
                    }

                    // From here every path re-enables the UI itself, through the finally of
                    // UploadParFile or the download-and-compare callbacks.
                    enableOnExit = false;
                    // Ixbeza drives, or the user setting, upload directly. Other drives are first
                    // downloaded and compared against the file.
                    if (AllowUploadWithoutDownload || SelectedDrive.Drive.IsIxbeza)
                    {
                        UploadParFile(vm.ParFile);
                        return false;
                    }

                    return DownloadFileBeforeUpload(vm.ParFile);
                }
            }
            finally
            {
                if (enableOnExit)
                {
                    EnableNetworkUICapabilities(true);
                }
            }
            return false;
        }

        private void UploadParFile(ParFile file)
        {
            try
            {
                // An upload is refused when the drive classes differ, when only the connected
                // drive is Ixbeza, or when both are Ixbeza and the first character of their
                // versions differs. For example, "2.10" and "3.01" are rejected.
                if (SelectedDrive.Drive.GetType() != file.Drive.GetType()
                    || (SelectedDrive.Drive.IsIxbeza && !file.Drive.IsIxbeza
                    || SelectedDrive.Drive.IsIxbeza && file.Drive.IsIxbeza && SelectedDrive.Drive.Version[0] != file.Drive.Version[0]))
                {
                    IncompatibleDriveOnUpload(SelectedDrive.Drive, file.Drive);
                    return;
                }

                // M1000 and HPV1000 files use MemoBus and go ahead despite out-of-range values
                // only if the user agrees; other files take the classic upload with no prompt
                // here.
                if (file.Drive is M1000 || file.Drive is HPV1000)
                {
                    MessageBoxResult result = MessageBoxResult.Yes;
                    if (!file.AllAreValid)
                    {
                        result = MessageBox.Show("The current file has some values that are out of range. Do you want to continue?", "Upload Confirmation Dialog", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    }

                    if (result == MessageBoxResult.Yes)
                    {
                        UploadM1000(file.Items, file.Path);
                    }
                }
                else
                {
                    Upload(file.Items);
                }
            }
            finally
            {
                EnableNetworkUICapabilities(true);
            }
        }

        /// <summary>
        /// Runs the classic UploadWorker in a modal progress dialog; the second argument is the
        /// skipped-switches flag that callback_TempFileOpened computes, and it is false here.
        /// </summary>
        private void Upload(List<ParItem> items)
        {
            SerialPort port = new SerialPort(SelectedPort.Name, 19200, Parity.None, 8, StopBits.One);
            port.DtrEnable = true;
            port.RtsEnable = true;
            UploadProgressDialog uploadWindow = new UploadProgressDialog(new UploadWorker(items, 2000), false);
            uploadWindow.ShowDialog();
        }

        /// <summary>
        /// Runs a MemoBus upload to the selected drive, with the file path as its source, and the
        /// worker closes the serial port itself. On completion any logged errors open in a log
        /// window before the port is closed.
        /// </summary>
        private void UploadM1000(List<ParItem> items, string path)
        {
            var upload_worker = new MemoBusUploadWorker(items, 2000)
            {
                Drive = SelectedDrive.Drive,
                Source = path,
                AutoCloseSerialPort = true
            };
            UploadProgressDialog uploadWindow = new UploadProgressDialog(upload_worker);
            uploadWindow.OnCompleted += () =>
            {
                if (upload_worker.LoggedErrors.Count > 0)
                {
                    new UploadLogWindow(upload_worker.LoggedErrors).Show();
                }
                COMPort.Close();
            };
            uploadWindow.ShowDialog();
        }

        private void callback_UploadParameters(ParFile par)
        {
            try
            {
                // Same rule as UploadParFile: the drive type is compared by runtime type.
                if (SelectedDrive.Drive.GetType() != par.Drive.GetType()
                    || (SelectedDrive.Drive.IsIxbeza && !par.Drive.IsIxbeza
                    || SelectedDrive.Drive.IsIxbeza && par.Drive.IsIxbeza && SelectedDrive.Drive.Version[0] != par.Drive.Version[0]))
                {
                    IncompatibleDriveOnUpload(SelectedDrive.Drive, par.Drive);
                    return;
                }

                // Only non-Ixbeza files get the blocking range check. Ixbeza files go on to the
                // yes/no range prompt below.
                if (!par.Drive.IsIxbeza && !ValidateParametersInRange(par))
                {
                    return;
                }

                // Regex.Replace strips everything up to the last backslash to show only the file
                // name, so "C:\jobs\f.par" shows as "f.par".
                if (!par.AllAreValid && MessageBox.Show("The file \"" + Regex.Replace(par.Path, @"^.*\\", "") + "\" has some values that are out of range. Do you want to continue?", "Upload Confirmation Dialog", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    EnableNetworkUICapabilities(true);
                    return;
                }

                if (par.Drive is M1000 || par.Drive is HPV1000)
                {
                    UploadM1000(par.Items, par.Path);
                    return;
                }

                Upload(par.Items);
            }
            finally
            {
                EnableNetworkUICapabilities(true);
            }
        }

        /// <summary>
        /// Shows the runtime class names of both drives, and Yes opens the help document.
        /// </summary>
        private void IncompatibleDriveOnUpload(Drive current, Drive parFile)
        {
            if (MessageBox.Show("Cannot safely Upload parameters to a drive of a different type\n\nDrive: " + current.GetType().Name + "\nLocal: " + parFile.GetType().Name + "\n\nWould you like to open the documentation now?", "Incompatibility Dialog", MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
            {
                ShowHelp();
            }
        }

        /// <summary>
        /// Downloads the drive's current parameters to a temporary file and compares them with
        /// toUpload before uploading. Returns true when the flow has stopped, so the caller's
        /// ConnectToDrive closes the port. Returns false when the flow continues in a callback that
        /// closes the port itself. An unopened file is opened first, and StartUpload then runs from
        /// its Opened event, where its result is not used.
        /// </summary>
        private bool DownloadFileBeforeUpload(ParFile toUpload)
        {
            bool StartUpload()
            {
                if (!toUpload.AllAreValid && MessageBox.Show("The current file has some values that are out of range and cannot be safely uploaded.", "Upload Out of range Dialog", MessageBoxButton.OK, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
                {
                    return true;
                }

                // The progress and save dialogs here are modal, so the call returns only with the
                // temporary path or with null.
                string tempFile = DownloadTempFile(false, true);
                if (tempFile != null)
                {
                    if (!toUpload.IsOpen)
                    {
                        toUpload.ForView = false;
                        toUpload.Opened += par => compare_OpenTempFileFromDrive(par, tempFile);
                        toUpload.Open();
                    }
                    else
                    {
                        compare_OpenTempFileFromDrive(toUpload, tempFile);
                    }
                    return false;
                }
                return true;
            }

            if (toUpload.IsOpen)
            {
                return StartUpload();
            }

            toUpload.ForView = false;
            toUpload.Opened += par => StartUpload();
            toUpload.OpenWorkerFailed += () =>
            {
                EnableNetworkUICapabilities(true);
                COMPort.Close();
            };
            toUpload.Open();
            return false;
        }

        /// <summary>
        /// Serves compare-with-drive: it detects the drive and refuses one in programming mode.
        /// Otherwise it downloads to a temporary file and hands the path to tempFileCreated.
        /// Returning true lets ConnectToDrive close the port once the callback returns.
        /// </summary>
        private void DownloadTempFile(Action<string> tempFileCreated)
        {
            EnableNetworkUICapabilities(false);
            COMPort.Close();
            ConnectToDrive(() =>
            {
                try
                {
                    if ((currentDriveType & EDriveType.QUATTRO_IN_PROGRAMMING_MODE) == EDriveType.QUATTRO_IN_PROGRAMMING_MODE || (currentDriveType & EDriveType.HPV_IN_PROGRAMMING_MODE) == EDriveType.HPV_IN_PROGRAMMING_MODE)
                    {
                        MessageBox.Show("The connected drive is currently in programming mode.", "Drive Mode", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    else
                    {
                        tempFileCreated(DownloadTempFile(false, false));
                    }
                    return true;
                }
                finally
                {
                    EnableNetworkUICapabilities(true);
                }
            }, null, false);
        }

        /// <summary>
        /// Downloads the drive's parameters into a new temporary file and returns its path. Returns
        /// null when no port is selected or the progress dialog is not accepted;
        /// Path.GetTempFileName creates the empty file first. The protocol follows the exact
        /// detected type: only M1000 or HPV1000 use MemoBus, and any flag combination takes the
        /// classic path. The save runs through RunWorkerSync before the path is returned, and
        /// autoOpen adds the reopen handler used for normal saves.
        /// </summary>
        private string DownloadTempFile(bool autoOpen, bool downloadingBeforeUploading = false)
        {
            if (SelectedPort == null)
            {
                return null;
            }

            string tempPath = Path.GetTempFileName();

            if (currentDriveType != EDriveType.HPV1000 && currentDriveType != EDriveType.M1000)
            {
                SerialPort port = new SerialPort(SelectedPort.Name, 19200, Parity.None, 8, StopBits.One);
                port.DtrEnable = true;
                port.RtsEnable = true;
                var downloader = new DownloadWorker(2000, false);
                var progressDialog = new DownloadProgressDialog(downloader, tempPath, Path.GetFileName(tempPath), 24, downloadingBeforeUploading);
                if (progressDialog.ShowDialog() == true)
                {
                    var saver = new SaveWorker(downloader.Drive, downloader.Items, tempPath, versionString, null, null, null, null);
                    if (autoOpen)
                    {
                        saver.RunWorkerCompleted += this.Saver_RunWorkerCompleted;
                    }
                    saver.RunWorkerSync();
                    return tempPath;
                }
                return null;
            }

            var memoBusDownloader = new MemoBusDownloadWorker(1000, SelectedDrive.Drive);
            var memoBusProgressDialog = new DownloadProgressDialog(memoBusDownloader, tempPath, Path.GetFileName(tempPath), 130);
            if (memoBusProgressDialog.ShowDialog() == true)
            {
                string dbVersion, dbRevision;
                memoBusDownloader.GetDatabaseVersion(out dbVersion, out dbRevision);
                var saver = new SaveWorker(memoBusDownloader.Drive, memoBusDownloader.Parameters, tempPath, versionString, null, null, dbVersion, dbRevision);
                if (autoOpen)
                {
                    saver.RunWorkerCompleted += this.Saver_RunWorkerCompleted;
                }
                saver.RunWorkerSync();
                return tempPath;
            }
            return null;
        }

        /// <summary>
        /// Runs CompareWorker in a modal validation dialog and returns true only when the upload
        /// may go ahead. Different drive types stop it at once. Other mismatches are collected as
        /// tab-indented lines, so control mode and units give "\tControl Mode.\n\tDifferent
        /// Units.". An advanced user may answer Yes to upload anyway; for anyone else, Yes opens
        /// help and both answers stop. Remaining differences need the summary dialog to be
        /// accepted, and a cancelled validation dialog returns false.
        /// </summary>
        private bool CompareOnUpload(ParFile to_upload, ParFile temp)
        {
            bool canUpload = false;
            CompareWorker comparer = new CompareWorker(to_upload.Parx, temp.Parx, false);
            UploadValidationProgressDialog validationDialog = new UploadValidationProgressDialog(comparer);
            if (validationDialog.ShowDialog() == true)
            {
                if (!comparer.AreDriveTypesCompatible)
                {
                    IncompatibleDriveOnUpload(temp.Drive, to_upload.Drive);
                    return false;
                }

                string incompatibilities = "";
                if (!comparer.AreDriveModesCompatible)
                {
                    // Each entry gets a leading newline unless it is the first, so the lines join
                    // without a blank start.
                    incompatibilities = incompatibilities + (incompatibilities != "" ? "\n" : "") + "\tControl Mode.";
                }
                if (comparer.AreSerialDiffs && !comparer.AreSerialModesCompatible())
                {
                    incompatibilities = incompatibilities + (incompatibilities != "" ? "\n" : "") + "\tSerial Mode";
                }
                if (!comparer.AreUnitsCompatible)
                {
                    incompatibilities = incompatibilities + (incompatibilities != "" ? "\n" : "") + "\tDifferent Units.";
                }
                if (!comparer.AreVersionsCompatible)
                {
                    incompatibilities = incompatibilities + (incompatibilities != "" ? "\n" : "") + "\tSoftware Version\n\nThe drive versions are incompatible:\n\tDrive: " + temp.Drive.Version + "\n\tLocal: " + to_upload.Drive.Version + "\n";
                }

                if (incompatibilities != "")
                {
                    string question = AdvancedUser ? "Do you wish to upload anyway?" : "Would you like to open the documentation?";
                    if (MessageBox.Show("Cannot Upload Parameters:\n\nThe Following parameters must be matching in order for the upload to complete succesfully:\n\n" + incompatibilities + "\n\n" + question, "Incompatibility Dialog", MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
                    {
                        if (!AdvancedUser)
                        {
                            ShowHelp();
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                if (comparer.AreDifferences)
                {
                    // The counts come from the left side, which is the local file being uploaded.
                    CompareOutputDialog output = new CompareOutputDialog(false)
                    {
                        CountBelowMinimum = comparer.LeftCompareInfo.CountExceedMinimum,
                        CountAboveMaximum = comparer.LeftCompareInfo.CountExceedMaximum,
                        CountDifferentListOptions = comparer.LeftCompareInfo.CountListMissing,
                        CountLogicFunctionsMissing = comparer.LeftCompareInfo.CountLogicFuncsMissing,
                        CountMissingParameters = comparer.LeftCompareInfo.CountDoesNotExistInRemote,
                        CountParametersOutOfOrder = comparer.LeftCompareInfo.CountOutOfOrder,
                        LocalDriveType = comparer.LeftFile.Drive.Name,
                        RemoteDriveType = comparer.RightFile.Drive.Name,
                        LocalVersion = comparer.LeftFile.Drive.Version,
                        RemoteVersion = comparer.RightFile.Drive.Version,
                        LocalUnits = comparer.LeftUnits.ToString(),
                        RemoteUnits = comparer.RightUnits.ToString()
                    };
                    output.AdditionalInformationPanel.IsExpanded = true;

                    if (output.ShowDialog() == true)
                    {
                        canUpload = true;
                    }
                }
                else
                {
                    canUpload = true;
                }
            }
            return canUpload;
        }

        /// <summary>
        /// Keeps the most recent path first, with no duplicates. An existing entry moves to the
        /// top, which leaves the count unchanged, so no trim is needed. A new entry is inserted at
        /// the top, and the list is cut to 8 by dropping the oldest. The removal inside the foreach
        /// is followed by return, so enumeration never resumes on the changed collection.
        /// </summary>
        public void AddFileToRecentList(string filePath)
        {
            /*
             * If the button already exists, remove it so that it can be added back to the top of the stack
             * rather than having a bunch of duplicate buttons.
             */
            int count = 0;
            foreach (RecentFileMetaData file in this.MostRecentFiles)
            {
                if (file.FullPath == filePath)
                {
                    this.MostRecentFiles.RemoveAt(count);
                    DirectlyAddToMostRecentFiles(filePath);

                    NotifyPropertyChanged("MostRecentFiles");
                    return;
                }

                count++;
            }

            DirectlyAddToMostRecentFiles(filePath);

            /*
             * Keep the files list to a length of 8.
             */
            if (this.MostRecentFiles.Count > 8)
            {
                this.MostRecentFiles.RemoveAt(this.MostRecentFiles.Count - 1);
            }

            NotifyPropertyChanged("MostRecentFiles");
        }

        /// <summary>
        /// Each entry stores the bare name for display, the full path for matching and reopening,
        /// and the time it was added.
        /// </summary>
        private void DirectlyAddToMostRecentFiles(string filePath)
        {
            this.MostRecentFiles.Insert(
                0,
                new RecentFileMetaData
                {
                    FileName = System.IO.Path.GetFileName(filePath),
                    FullPath = filePath,
                    TimeStamp = System.DateTime.Now
                }
            );
        }

        /**
         * Description: If a ZalroRel directory does not exist, create it under the current user's indivdual
         * profile directory. Overwrite/update the recent files file, even if it doesn't exist, because on first launch
         * ZalroRel won't be able to find a recent files file.
         */
        private void UpdateRecentFilesFile()
        {
            FileInfo file = new FileInfo(RecentFilesLocation);
            file.Directory.Create(); // If the directory already exists, this method does nothing.
            using (StreamWriter sw = File.CreateText(RecentFilesLocation))
            {
                JsonSerializer serializer = new JsonSerializer();
                // Written as JSON through Json.NET; LoadRecentFilesFile reads it back into the
                // same collection type.
                serializer.Serialize(sw, this.MostRecentFiles);
            }
        }

        /// <summary>
        /// The deserialized collection replaces the property's object, and the private setter
        /// raises nothing, so NotifyPropertyChanged is required for bindings to see the new list.
        /// </summary>
        private void LoadRecentFilesFile()
        {
            if (File.Exists(RecentFilesLocation))
            {
                using (StreamReader sr = File.OpenText(RecentFilesLocation))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    
                    this.MostRecentFiles = (ObservableCollection<RecentFileMetaData>) serializer.Deserialize(sr, typeof(ObservableCollection<RecentFileMetaData>));
                }
            }

            RemoveNonExistantFilesFromRecentList();

            NotifyPropertyChanged("MostRecentFiles");
        }

        private void RemoveNonExistantFilesFromRecentList()
        {
            // ToArray takes a snapshot, so removing entries does not change the sequence being
            // enumerated.
            foreach (var file in this.MostRecentFiles.Where(file => !File.Exists(file.FullPath)).ToArray())
            {
                this.MostRecentFiles.Remove(file);
            }
        }

        /// <summary>
        /// The item's tooltip holds the full path, and opening it moves that entry to the top of
        /// the list.
        /// </summary>
        private void RecentFileSelected(object sender, RoutedEventArgs e)
        {
            RibbonApplicationMenuItem item = sender as RibbonApplicationMenuItem;

            if ( item != null )
            {
                if (File.Exists(item.ToolTip.ToString()))
                {
                    this.Open(item.ToolTip.ToString());
                }
                else
                {
                    MessageBox.Show("File does not exist", "IO Error", MessageBoxButton.OK);
                    RemoveNonExistantFilesFromRecentList();
                    NotifyPropertyChanged("MostRecentFiles");
                }
            }
        }

        /// <summary>
        /// .par files are saved through Save As, and .parx files are saved in place with IsModified
        /// cleared. The flag is turned off in both cases, even when the Save As dialog is
        /// dismissed.
        /// </summary>
        private void QuickRibbonButtonSave_Click(object sender, RoutedEventArgs e)
        {
            if (this.Tabs.SelectedContent is UserControl && (this.Tabs.SelectedContent as UserControl).Content is ParFileViewModel)
            {
                var filevm = (this.Tabs.SelectedContent as UserControl).Content as ParFileViewModel;
                if (Path.GetExtension(filevm.ParFile.Path).ToLower() == ".par")
                {
                    PromptUserToSave();
                }
                else
                {
                    filevm.ParFile.Save();
                    filevm.ParFile.IsModified = false;
                }

                IsQuickSaveEnabled = false;
            }
        }

        /// <summary>
        /// Leaves CanExecute at its default of false unless the selected tab holds a parameter
        /// file.
        /// </summary>
        private void CanExecute_FocusFilterCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            if (IsCurrentTabParameterFile) e.CanExecute = true;
        }

        private void Executed_FocusFilterCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ((this.Tabs.SelectedContent as UserControl).Content as ParFileViewModel).Menu.FilterComboBox.Focus();
        }

        /// <summary>
        /// The relative file name resolves against the process's current directory.
        /// </summary>
        public static void ShowHelp()
        {
            if (File.Exists("ZalroRelDoc.pdf"))
            {
                Process.Start("ZalroRelDoc.pdf");
            }
            else
            {
                MessageBox.Show("Unable to find ZalroRel help file");
            }
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        private void CanExecute_ShowHelpCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Executed_ShowHelpCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ShowHelp();
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            SettingsDialog window = new Dialogs.SettingsDialog(this);
            window.ShowDialog();
        }

        /// <summary>
        /// Saves the window bounds, then closes each file tab. ParFileClosing sets
        /// PreventWindowFromClosing when the user cancels or dismisses a Save As, and the window
        /// close is cancelled at that tab. The recent list is saved and the device watcher stopped
        /// only when the close goes through.
        /// </summary>
        private void RibbonWindow_Closing(object sender, CancelEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                // Use the RestoreBounds as the current values will be 0, 0 and the size of the screen
                ZalroRel.Properties.Settings.Default.Top = RestoreBounds.Top;
                ZalroRel.Properties.Settings.Default.Left = RestoreBounds.Left;
                ZalroRel.Properties.Settings.Default.Height = RestoreBounds.Height;
                ZalroRel.Properties.Settings.Default.Width = RestoreBounds.Width;
                ZalroRel.Properties.Settings.Default.Maximized = true;
            }
            else
            {
                ZalroRel.Properties.Settings.Default.Top = this.Top;
                ZalroRel.Properties.Settings.Default.Left = this.Left;
                ZalroRel.Properties.Settings.Default.Height = this.Height;
                ZalroRel.Properties.Settings.Default.Width = this.Width;
                ZalroRel.Properties.Settings.Default.Maximized = false;
            }

            ZalroRel.Properties.Settings.Default.Save();

            // Reset first, because a cancelled single-tab close also sets this flag, which would
            // otherwise cancel this window close at the first tab.
            PreventWindowFromClosing = false;
            foreach (ClosableTab tab in Tabs.Items)
            {
                var usercontrol = tab.Content as UserControl;
                if (usercontrol != null && usercontrol.Content is ParFileViewModel)
                {
                    (usercontrol.Content as ParFileViewModel).ParFile.Close();
                }

                if (PreventWindowFromClosing)
                {
                    e.Cancel = true;
                    return;
                }
            }
            UpdateRecentFilesFile();

            _COMPortWatcher.Stop();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            var about = new AboutDialog();
            about.Website = "http://www.company.example";
            about.Elevator = "http://www.products.example";
            about.ShowDialog();
        }

        /// <summary>
        /// The setter is called from the DriveGuesser callback. Dispatcher.Invoke runs
        /// PopulateDrives and the notifications on the UI thread and waits, so the candidates and
        /// any auto-selected drive exist before the callback goes on. An error box shown by
        /// PopulateDrives blocks the caller until it is closed.
        /// </summary>
        private EDriveType currentDriveType
        {
            get
            {
                return _currentDriveType;
            }
            set
            {
                _currentDriveType = value;
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    PopulateDrives();
                    NotifyPropertyChanged("AllowNetworkingDownload");
                    NotifyPropertyChanged("AllowUploadCurrent");
                    NotifyPropertyChanged("AllowFirmwareTab");
                    NotifyPropertyChanged("AllowQuattroFirmwareUpload");
                    NotifyPropertyChanged("AllowHPVFirmwareUpload");
                }));
            }
        }

        public string DriveVersion
        {
            get
            {
                return _driveVersion;
            }
            // null is stored as an empty string, so readers always get a non-null version.
            set
            {
                if (value == null)
                {
                    _driveVersion = "";
                }
                else
                {
                    _driveVersion = value;
                }

                NotifyPropertyChanged("DriveVersion");
            }
        }

        /// <summary>
        /// The rescan runs on a new thread because _COMPortWatcher_EventArrived may wait on
        /// DetectorKey, and passing false with no event keeps the selection. RefreshComPortGUIList
        /// meanwhile shows the last completed scan if one is pending.
        /// </summary>
        private void PortSelectButton_DropDownOpened(object sender, EventArgs e)
        {
            Thread t = new Thread(delegate (object _)
            { this._COMPortWatcher_EventArrived(false, null); });
            t.Start();

            this.RefreshComPortGUIList();
        }

        /// <summary>
        /// Rescans on close; the scan's completion updates Ports because the drop-down is no longer
        /// open.
        /// </summary>
        private void PortSelectButton_DropDownClosed(object sender, EventArgs e)
        {
            Thread t = new Thread(delegate (object _)
            { this._COMPortWatcher_EventArrived(false, null); });
            t.Start();
        }

        public TabItem SelectedTab
        {
            get
            {
                return (TabItem)this.Tabs.SelectedItem;
            }
            set
            {
                this.Tabs.SelectedItem = value;
                IsComparisonAllowed();
            }
        }

        /// <summary>
        /// Assigning the port that is already selected clears the selection instead, so the setter
        /// acts as a toggle. The old port's IsSelected is cleared, and its PropertyChanged handler
        /// ignores that because the port is no longer selected. The setter also runs on WMI and
        /// worker threads, so the button is enabled through Dispatcher.Invoke.
        /// </summary>
        public COMPortView SelectedPort
        {
            get
            {
                return _SelectedPort;
            }
            set
            {
                if (_SelectedPort != null && _SelectedPort.IsSelected && _SelectedPort == value)
                {
                    value = null;
                }

                if (_SelectedPort != null)
                {
                    _SelectedPort.IsSelected = false;
                }

                _SelectedPort = value;
                if (value == null)
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        this.PortSelectButton.IsEnabled = true;
                    }));
                    UpdateNetworkingInformation();
                    NotifyPropertyChanged("SelectedPort");
                }
                else
                {
                    UpdateNetworkingInformation();
                    NotifyPropertyChanged("SelectedPort");
                }
            }
        }

        public double refreshIconAngle { get; set; }

        /// <summary>
        /// Detects the drive on SelectedPort and runs detected on the UI thread. DriveGuesser
        /// reports the type and version through the callback, and setting currentDriveType rebuilds
        /// Drives and may auto-select a drive before detected runs. detected returns whether the
        /// port should now be closed, and a null detected counts as true. connectingToDrive turns
        /// the networking buttons off for the whole exchange.
        /// </summary>
        private void ConnectToDrive(Func<bool> detected = null, Action noDrive = null, bool ResetCurrentInfo = true)
        {
            connectingToDrive = true;
            UpdateNetworkingInformation();

            count++;

            bool shouldClosePort = true;

            // With ResetCurrentInfo the previous drive is deselected and the networking UI
            // disabled until detection finishes.
            if (ResetCurrentInfo)
            {
                if (SelectedDrive != null)
                {
                    SelectedDrive.IsSelected = false;
                }

                //Disable networking capabilities when this begins the connecting process because we don't know what drive we are connected to yet
                EnableNetworkUICapabilities(false);
            }

            try
            {
                DriveGuesser guesser = new DriveGuesser();
                guesser.getDriveType(this.SelectedPort.Name, (driveType, version) =>
                {
                    currentDriveType = driveType;
                    DriveVersion = version;
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            this.PortSelectButton.IsEnabled = true;
                            // NONE returns early; the finally block still runs and closes the
                            // port. COMM_ERROR skips the detected action, and shouldClosePort
                            // stays true.
                            if (driveType == EDriveType.NONE)
                            {
                                if (noDrive != null)
                                {
                                    noDrive();
                                }
                                return;
                            }
                            if (driveType != EDriveType.COMM_ERROR)
                            {
                                shouldClosePort = detected?.Invoke() ?? true;
                            }
                        }
                        finally
                        {
                            //Re-enable the networking UI because we have now finished connecting to the drive
                            EnableNetworkUICapabilities(true);

                            if (shouldClosePort) COMPort.Close();
                        }
                    }));
                    // Dispatcher.Invoke waits, so this runs only after detected, and anything
                    // modal it showed, has finished.
                    connectingToDrive = false;
                    UpdateNetworkingInformation();
                });
                guesser.RunWorkerAsync();
            }
            catch (UnauthorizedAccessException ex)
            {
                // This handler covers exceptions thrown while setting up or starting the guesser,
                // not those raised inside its callback.
                this.PortSelectButton.IsEnabled = true;
                Console.WriteLine("Attempted to open port that was already open " + ex.Message);
                connectingToDrive = false;

                EnableNetworkUICapabilities(true);

                UpdateNetworkingInformation();
            }
        }

        /// <summary>
        /// Each read stamps the detected DriveVersion into the drive, so the version checks in the
        /// upload paths see the connected drive's version.
        /// </summary>
        public DriveView SelectedDrive
        {
            get
            {
                var drive = _SelectedDrive;
                if (drive != null && drive.Drive != null)
                {
                    drive.Drive.Version = DriveVersion;
                }
                return drive;
            }

            set
            {
                if (value != null)
                {
                    _SelectedDrive = value;
                    NotifyPropertyChanged("SelectedDrive");
                }
            }
        }

        /// <summary>
        /// Computed on each read; bindings learn of changes through the notifications raised by
        /// IsNetworkingUIEnabled, UpdateNetworkingInformation and currentDriveType.
        /// </summary>
        public bool AllowNetworkingDownload
        {
            get
            {
                return connectingToDrive == false && this.IsNetworkingUIEnabled && this.SelectedPort != null;
            }
        }

        /// <summary>
        /// Needs no detection in progress, networking enabled, a selected port, at least one open
        /// file and a selected parameter tab.
        /// </summary>
        public bool AllowUploadCurrent
        {
            get
            {
                return connectingToDrive == false && this.IsNetworkingUIEnabled && this.SelectedPort != null && this.OpenedParFiles.Count > 0 && this.AllowCompareToFileButton;
            }
        }

        public bool AllowQuattroFirmwareUpload
        {
            get
            {
                return this.connectingToDrive == false && this.IsNetworkingUIEnabled && this.SelectedPort != null;
            }
        }

        public bool AllowHPVFirmwareUpload
        {
            get
            {
                return this.connectingToDrive == false && this.IsNetworkingUIEnabled && this.SelectedPort != null;
            }
        }

        public bool AllowFirmwareTab
        {
            get
            {
                return this.connectingToDrive == false && this.currentDriveType == EDriveType.HPV_IN_PROGRAMMING_MODE || this.currentDriveType == EDriveType.QUATTRO_IN_PROGRAMMING_MODE;
            }
        }

        /// <summary>
        /// Tabs.Items also counts the selected tab and any comparison tabs, so one other tab of
        /// either kind enables it.
        /// </summary>
        public bool AllowCompareToTabButton
        {
            get
            {
                if (this.SelectedTab != null)
                {
                    var parview = this.SelectedTab.Content as UserControl;

                    if (parview != null && parview.Content is ParFileViewModel)
                    {
                        return this.Tabs.Items.Count > 1;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The selected parameter tab counts itself, so any parameter tab qualifies.
        /// </summary>
        public bool AllowCompareToFileButton
        {
            get
            {
                if (this.SelectedTab != null)
                {
                    var parview = this.SelectedTab.Content as UserControl;

                    if (parview != null && parview.Content is ParFileViewModel)
                    {
                        return this.Tabs.Items.Count > 0;
                    }
                }

                return false;
            }
        }

        public bool AllowCompareWithDriveButton
        {
            get
            {
                return AllowUploadCurrent;
            }
        }

        public bool IsSaveAsEnabled
        {
            get
            {
                return this.OpenedParFiles.Count > 0 && this.AllowCompareToFileButton;
            }
        }

        // Print also serves comparison tabs.
        public bool IsPrintEnabled => IsSaveAsEnabled || this.SelectedTab?.Content is ParFileComparison;

        /// <summary>
        /// Raises change notifications for the tab-dependent buttons so bindings re-read them; it
        /// computes nothing itself.
        /// </summary>
        public void IsComparisonAllowed()
        {
            this.NotifyPropertyChanged("AllowCompareToTabButton");
            this.NotifyPropertyChanged("AllowCompareToFileButton");
            this.NotifyPropertyChanged("IsSaveAsEnabled");
            this.NotifyPropertyChanged("IsPrintEnabled");
            this.NotifyPropertyChanged("AllowCompareWithDriveButton");
            this.NotifyPropertyChanged("AllowUploadCurrent");
        }

        public void IsSaveEnabled()
        {
            this.NotifyPropertyChanged("IsSaveAsEnabled");
        }

        /// <summary>
        /// Name of the port the user last picked; detector_Detected reselects a port with this name
        /// after a rescan when AllowAutoConnect is set.
        /// </summary>
        private string PreviousSelectedPort { get; set; } = null;

        public bool AllowAutoConnect { get; set; } = false;

        public bool IsNetworkingUIEnabled
        {
            get
            {
                return isNetworkingUIEnabled;
            }

            // The setter notifies each Allow property that reads the flag.
            protected set
            {
                isNetworkingUIEnabled = value;
                NotifyPropertyChanged("AllowNetworkingDownload");
                NotifyPropertyChanged("AllowUploadCurrent");
                NotifyPropertyChanged("AllowFirmwareTab");
                NotifyPropertyChanged("AllowQuattroFirmwareUpload");
                NotifyPropertyChanged("AllowHPVFirmwareUpload");
                NotifyPropertyChanged("AllowCompareWithDriveButton");
            }
        }

        private void UpdateNetworkingInformation()
        {
            NotifyPropertyChanged("SelectedPort");
            NotifyPropertyChanged("AllowNetworkingDownload");
            NotifyPropertyChanged("AllowUploadCurrent");
            NotifyPropertyChanged("AllowFirmwareTab");
            NotifyPropertyChanged("AllowQuattroFirmwareUpload");
            NotifyPropertyChanged("AllowHPVFirmwareUpload");
            NotifyPropertyChanged("AllowCompareWithDriveButton");
        }

        public bool AllowUploadWithoutDownload { get; set; }

        public Brush MenuBrush
        {
            get
            {
                return menuBrush;
            }

            set
            {
                menuBrush = value;
                NotifyPropertyChanged("MenuBrush");
            }
        }

        /// <summary>
        /// CompareOnUpload reads this flag to let an upload proceed despite incompatibilities; the
        /// setter also turns MenuBrush red.
        /// </summary>
        public bool AdvancedUser
        {
            get
            {
                return advancedUser;
            }
            set
            {
                advancedUser = value;
                MenuBrush = Brushes.Red;
            }
        }

        private Visibility _AllowUploadVisibility;
        public Visibility AllowUploadVisibility
        {
            get { return _AllowUploadVisibility; }
            set { _AllowUploadVisibility = value; NotifyPropertyChanged("AllowUploadVisibility"); }
        }

        public bool AllowHPV1000StandardMenu { get; set; }

        /// <summary>
        /// Gates the quick-save command and the unsaved-file prompt before an upload. Tab switches
        /// and edits set it, and quick save clears it.
        /// </summary>
        public bool IsQuickSaveEnabled
        {
            get { return _IsQuickSaveEnabled; }
            set { _IsQuickSaveEnabled = value; NotifyPropertyChanged("IsQuickSaveEnabled"); }
        }

        public ObservableCollection<COMPortView> Ports { get; set; }

        public ObservableCollection<DriveView> Drives { get; set; }

        public ObservableCollection<ParFile> OpenedParFiles { get; set; }

        /// <summary>
        /// Pairs of display name and full path for the compare menu; display names gain parent
        /// folders when file names clash, the same way tab titles do.
        /// </summary>
        public ObservableCollection<Tuple<string, string>> OpenedParFilesMenu { get; set; }

        /// <summary>
        /// Keyed by full path; CompareTabClicked looks files up here by a substring of the path.
        /// </summary>
        public IDictionary<string, ParFile> OpenedParFilesMap { get; private set; }

        public Dictionary<string, ParameterHook> PostParFileOpenHooks { get; set; }

        public string versionString { get; private set; }
        protected bool PreventWindowFromClosing { get; set; } = false;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers run synchronously on the calling thread, which for SelectedPort changes can be
        /// a WMI thread or a worker thread.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns the last NumOfParents backslash-separated parts of path. The format doubles the
        /// braces, so 2 builds the pattern with {2}; for C:\jobs\a\f.par, 2 gives "a\f.par" and 1
        /// gives "f.par". When the path has fewer parts than asked, the whole path is returned.
        /// </summary>
        private string showOneMoreDirectory(string path, int NumOfParents)
        {
            var rex = new Regex(String.Format(@"(\\[^\\]+){{{0}}}$", NumOfParents));
            var match = rex.Match(path);
            if (!match.Success)
            {
                return path;
            }
            return match.Value.Substring(1);
        }

        /// <summary>
        /// True when two entries share a display name but not a path; identical pairs never count,
        /// because both parts match.
        /// </summary>
        private bool checkForDuplicates(IEnumerable<Tuple<string, string>> listNames)
        {
            foreach (Tuple<string, string> name in listNames)
            {
                foreach (Tuple<string, string> otherName in listNames)
                {
                    if ((otherName.Item1 == name.Item1) && (otherName.Item2 != name.Item2))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The menu names are recomputed before the map entry is written; a second file with the
        /// same path replaces the map entry.
        /// </summary>
        private void AddToOpenedParFileList(ParFile par)
        {
            this.FixTabListNames(true, par);
            OpenedParFilesMap[par.Path] = par;
        }

        /// <summary>
        /// Recomputes the compare-menu names after par is added (addNew) or removed. A path already
        /// in the menu ends the method. Entries whose names end with par's file name are pulled
        /// out, joined by the new entry when adding, then widened pass by pass from two parent
        /// folders until no two names clash, and re-added. Tuples compare by value, so equal name
        /// and path pairs collapse in the HashSets.
        /// </summary>
        private void FixTabListNames(bool addNew, ParFile par)
        {
            var name = Path.GetFileName(par.Path);
            var changedNames = new HashSet<Tuple<string, string>>();
            // The file name is escaped, so its dots and brackets match only themselves. The "$"
            // anchors the match to the end, so "x\f.par" matches "f.par".
            var rex = new Regex(Regex.Escape(name) + "$");
            foreach (Tuple<string, string> pair in OpenedParFilesMenu)
            {
                if (pair.Item2 == par.Path)
                {
                    return;
                }
                else if (rex.IsMatch(pair.Item1))
                {
                    changedNames.Add(pair);
                }
            }

            if (changedNames.Count > 0)
            {
                bool anyDuplicates;
                foreach (Tuple<string, string> pair in changedNames)
                {
                    OpenedParFilesMenu.Remove(pair);
                }
                if (addNew)
                {
                    changedNames.Add(new Tuple<string, string>(name, par.Path));
                }

                anyDuplicates = true;
                int NumOfParents = 2;
                while (anyDuplicates)
                {
                    var updatedNames = new HashSet<Tuple<string, string>>();
                    foreach (Tuple<string, string> pair in changedNames)
                    {
                        updatedNames.Add(new Tuple<string, string>(this.showOneMoreDirectory(pair.Item2, NumOfParents), pair.Item2));
                    }
                    changedNames = updatedNames;
                    anyDuplicates = this.checkForDuplicates(changedNames);
                    NumOfParents++;
                }

                foreach (Tuple<string, string> pair in changedNames)
                {
                    OpenedParFilesMenu.Add(pair);
                }
            }
            else if (addNew)
            {
                OpenedParFilesMenu.Add(new Tuple<string, string>(name, par.Path));
            }
        }

        /// <summary>
        /// Keeps the local file in FileToUpload and opens the downloaded temporary file. Its Opened
        /// callback continues the upload, and a failed open re-enables the UI.
        /// </summary>
        private void compare_OpenTempFileFromDrive(ParFile par, string _TempFilePath)
        {
            FileToUpload = par;

            ParFile tempFile = new ParFile(_TempFilePath);
            tempFile.Opened += this.callback_TempFileOpened;
            tempFile.OpenWorkerFailed += delegate ()
            {
                EnableNetworkUICapabilities(true);
            };
            tempFile.Open();
        }

        /// <summary>
        /// Runs once the drive's download has opened: it compares the download with FileToUpload,
        /// synchronizes the two and uploads with a modal progress dialog. The COM port is closed
        /// and the UI re-enabled however this ends.
        /// </summary>
        private void callback_TempFileOpened(ParFile tempFile)
        {
            try
            {
                //this is where we start the upload
                if (CompareOnUpload(FileToUpload, tempFile))
                {
                    /*
                     * Does one more comparison
                     * to remove any unnecessary writes
                     * Must occur after the compare is complete
                     */
                    SynchronizeWorker syncWorker = new SynchronizeWorker(FileToUpload.Parx, new ParxFile[] { tempFile.Parx });
                    // DoWork is called directly with null arguments, so synchronization completes
                    // on this thread before the upload is built. The upload sends tempFile.Items,
                    // the downloaded file's items, not the items of FileToUpload.
                    syncWorker.SynchronizeWorker_DoWork(null, null);
                    UploadProgressDialog uploadWindow = new UploadProgressDialog(new ParLib.Workers.UploadWorker(tempFile.Items, 2000), syncWorker.SkippedSwitches.Count > 0);
                    // Once the upload completes, any switches that synchronization skipped are
                    // listed in a log window.
                    uploadWindow.OnCompleted += delegate
                    {
                        if (syncWorker.SkippedSwitches.Count > 0)
                        {
                            List<ClassicErrorString> listOfSkippedSwitches = new List<ClassicErrorString>();

                            foreach (string name in syncWorker.SkippedSwitches)
                            {
                                listOfSkippedSwitches.Add(new ClassicErrorString(name, "Was not uploaded due to minor firmware incompatability"));
                            }

                            new UploadLogWindowClassic(listOfSkippedSwitches).Show();
                        }
                        ParLib.Protocols.COMPort.Close();

                    };
                    uploadWindow.ShowDialog();
                }
            }
            catch (NullReferenceException)
            {
                ParLib.Protocols.COMPort.Close();
                MessageBox.Show("An error occoured while uploading to the drive", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                ParLib.Protocols.COMPort.Close();
                EnableNetworkUICapabilities(true);
            }
            // Runs after the finally block, so the temporary download is removed whether or not
            // anything was uploaded, as long as nothing escaped the catch.
            File.Delete(tempFile.Path);
        }

        /// <summary>
        /// Opens a comparison tab for two files. An unknown drive type on either side stops it, and
        /// different drive names need a Yes. The tab is added and selected before Compare runs.
        /// </summary>
        protected void DoCompare(ParFile leftFile, ParFile rightFile)
        {
            if (leftFile == null || rightFile == null)
            {
                return;
            }
            var result = new ParFileComparison(this.DriveVersion, leftFile, rightFile);

            Drive LeftDrive = result.LeftParFile.Drive, RightDrive = result.RightParFile.Drive;
            if (LeftDrive == null)
            {
                MessageBox.Show("The left drive type could not be determined. The likely cause is a corrupt file.",
                    "Unknown Drive Type", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (RightDrive == null)
            {
                MessageBox.Show("The right drive type could not be determined. The likely cause is a corrupt file.",
                    "Unknown Drive Type", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (LeftDrive.Name != RightDrive.Name)
            {
                var box_result = MessageBox.Show("Files have different drive types. Do you still want to compare?", "Mismatching drive types",
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                if (box_result != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            var tab = new ClosableTab(result, result.Title);
            Tabs.Items.Add(tab);
            this.SelectedTab = tab;
            // Ixbeza drives are compared with false and the others with true.
            if (LeftDrive.IsIxbeza)
                result.Compare(false);
            else
                result.Compare(true);
        }

        /// <summary>
        /// Created on first read; the command parameter is the string passed to CompareTabClicked
        /// and matched against the open file paths.
        /// </summary>
        public ICommand CompareTabButtonSelect
        {
            get
            {
                if (this.compareTabButtonSelect == null)
                {
                    this.compareTabButtonSelect = new GenericCommand(delegate (object obj)
                    {
                        this.CompareTabClicked((string)obj);
                    });
                }

                return this.compareTabButtonSelect;
            }

            set
            {
                this.compareTabButtonSelect = value;
            }
        }

        /// <summary>
        /// Compares the selected parameter tab with the open file whose path contains filename; the
        /// first key in the dictionary's enumeration order that contains it wins. When either file
        /// is Ixbeza, the pair is compared only if CompareDriveType accepts it.
        /// </summary>
        private void CompareTabClicked(string filename)
        {

            string chosenPath = "";
            foreach (var _path in OpenedParFilesMap.Keys)
            {
                if (_path.Contains(filename))
                {
                    chosenPath = _path;
                    break;
                }
            }

            // If no key matched, chosenPath stays empty and the dictionary lookup throws
            // KeyNotFoundException.
            ParFile chosenFile = OpenedParFilesMap[chosenPath];
            ParFile currentFile = null;
            if (this.Tabs.SelectedItem is ClosableTab)
            {
                ClosableTab tab = this.Tabs.SelectedItem as ClosableTab;
                if (tab.Content is UserControl && (tab.Content as UserControl).Content is ParFileViewModel)
                {
                    currentFile = ((tab.Content as UserControl).Content as ParFileViewModel).ParFile;
                }
            }

            if (currentFile == null || chosenFile == null)
            {
                return;
            }

            if ((currentFile.Drive.IsIxbeza || chosenFile.Drive.IsIxbeza) && !currentFile.Drive.CompareDriveType(chosenFile.Drive))
            {
                MessageBox.Show("ZalroRel does not support comparing HPV1000 or M1000 with other drive types");
                return;
            }

            DoCompare(currentFile, chosenFile);
        }

        /// <summary>
        /// Removes the menu entry first, so FixTabListNames does not stop at the file's own path
        /// and instead retitles the remaining namesakes. break ends the loop right after the
        /// removal, before the enumeration could see the changed collection.
        /// </summary>
        private void RemoveFromOpenedParFileList(ParFile par)
        {
            foreach (Tuple<string, string> tuple in this.OpenedParFilesMenu)
            {
                if (tuple.Item2 == par.Path)
                {
                    this.OpenedParFilesMenu.Remove(tuple);
                    break;
                }
            }

            FixTabListNames(false, par);

            OpenedParFilesMap.Remove(par.Path);
        }

        /// <summary>
        /// Keeps a comparison tab's header in step with its diff's Title.
        /// </summary>
        private void callback_ParFileDiff_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ParFileDiff)
            {
                var diff = sender as ParFileDiff;

                foreach (ClosableTab tab in this.Tabs.Items)
                {
                    if (tab.Content == diff)
                    {
                        var headertab = tab.Header as ClosableHeader;

                        if (e.PropertyName.Equals("Title"))
                        {
                            headertab.Title = diff.Title;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the selected tab with a file chosen from disk. The comparison starts when that
        /// file's Opened event arrives, using whichever tab is selected at that moment.
        /// </summary>
        private void CompareButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = DialogFactory.createParOpenFileDialog("Compare File Select Dialog", false);
            if (dialog.ShowDialog() == false) return;
            ParFile file = new ParFile(dialog.FileName);
            file.Opened += this.callback_RightFileCompare_Opened;
            file.Open();
        }

        /// <summary>
        /// Compares the selected parameter file with a fresh download from the drive, which is
        /// opened from its temporary file like a file from disk.
        /// </summary>
        private void CompareToDrive_Click(object sender, RoutedEventArgs e)
        {
            if (IsCurrentTabParameterFile)
            {
                DownloadTempFile(tempFile =>
                {
                    ParFile file = new ParFile(tempFile);
                    file.Opened += this.callback_RightFileCompare_Opened;
                    file.Open();

                });
            }
        }

        private void callback_RightFileCompare_Opened(ParFile rightFile)
        {
            ParFile left_file = null;
            if (this.Tabs.SelectedItem is ClosableTab)
            {
                ClosableTab tab = this.Tabs.SelectedItem as ClosableTab;
                if (tab.Content is UserControl && (tab.Content as UserControl).Content is ParFileViewModel)
                {
                    left_file = ((tab.Content as UserControl).Content as ParFileViewModel).ParFile;
                }
            }

            // The selected tab may no longer hold a parameter file once this file has opened; as
            // in DoCompare, there is then nothing to compare with.
            if (left_file == null)
            {
                return;
            }

            if ((left_file.Drive.IsIxbeza || rightFile.Drive.IsIxbeza) && !left_file.Drive.CompareDriveType(rightFile.Drive))
            {
                MessageBox.Show("ZalroRel does not support comparing HPV1000 or M1000 with other drive types");
                return;
            }

            this.DoCompare(left_file, rightFile);
        }

        private void UploadFirmwareButton_Click(object sender, RoutedEventArgs e)
        {
            EnableNetworkUICapabilities(false);
            ParLib.Protocols.COMPort.Close();
            ConnectToDrive(() => UploadFirmware(), null, false);
        }

        private void DisposePort(SerialPort port)
        {
            port.Dispose();
        }

        /// <summary>
        /// Flashes firmware onto a drive in programming mode: Quattro uses the Quattro firmware
        /// dialog at 57600 baud, and HPV uses the HPV900 dialog at 115200. Drives not in
        /// programming mode get a message instead. The firmware worker runs in a modal progress
        /// dialog only after the flash erase is confirmed; otherwise the port object is disposed.
        /// Every path returns true, so ConnectToDrive closes the port afterwards.
        /// </summary>
        private bool UploadFirmware()
        {
            EnableNetworkUICapabilities(false);
            try
            {
                if ((currentDriveType & EDriveType.HPV_IN_PROGRAMMING_MODE) != EDriveType.HPV_IN_PROGRAMMING_MODE && (currentDriveType & EDriveType.QUATTRO_IN_PROGRAMMING_MODE) != EDriveType.QUATTRO_IN_PROGRAMMING_MODE)
                {
                    //Check to see if drive is known and say it's not available
                    if ((currentDriveType & EDriveType.QUATTRO) == EDriveType.QUATTRO || (currentDriveType & EDriveType.HPV900S2) == EDriveType.HPV900S2)
                    {
                        // Quattro and HPV900S2 get the programming-mode message, and any other
                        // drive is reported as unsupported under its view's name.
                        MessageBox.Show("The connected drive is not currently in programming mode", "Drive Mode", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    else
                    {
                        MessageBox.Show("ZalroRel does not support firmware uploads to the " + SelectedDrive.Name + " drive", "Unsupported drive for firmware upload", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    return true;
                }

                Microsoft.Win32.OpenFileDialog dialog = null;

                System.IO.Ports.SerialPort port = null;
                
                if ((currentDriveType & EDriveType.QUATTRO_IN_PROGRAMMING_MODE) == EDriveType.QUATTRO_IN_PROGRAMMING_MODE)
                {
                    dialog = DialogFactory.createQuattroFirmwareOpenFileDialog("Quattro Firmware Upload");
                    port = new SerialPort(this.SelectedPort.Name, 57600, Parity.None, 8, StopBits.One);
                    
                }
                else if ((currentDriveType & EDriveType.HPV_IN_PROGRAMMING_MODE) == EDriveType.HPV_IN_PROGRAMMING_MODE)
                {
                    dialog = DialogFactory.createHPV900FirmwareOpenFileDialog("HPV900 Firmware Upload");
                    port = new SerialPort(this.SelectedPort.Name, 115200, Parity.None, 8, StopBits.One);
                    
                }
                else
                {
                    return true;
                }

                if (dialog.ShowDialog() == true)
                {
                    switch (MessageBox.Show("Erase flash on the drive?", "Confirm Erase", MessageBoxButton.YesNo))
                    {
                        case MessageBoxResult.Yes:
                            UploadFirmwareWorker firmwareUploader = new UploadFirmwareWorker(this.SelectedDrive.Drive, dialog.FileName, 2000, true);
                            firmwareUploader.RunWorkerCompleted += this.firmwareUploader_RunWorkerCompleted;
                            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                var uploadWindow = new UploadFirmwareProgressDialog(firmwareUploader);
                                uploadWindow.ShowDialog();
                            }));
                            break;
                        default:
                            DisposePort(port);
                            break;
                    }
                }
                else
                {
                    DisposePort(port);
                }
            }
            finally
            {
                EnableNetworkUICapabilities(true);
            }
            return true;
        }

        private void firmwareUploader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the classic upload log window with one sample entry.
        /// </summary>
        private void MockUploadLog_Click(object sender, RoutedEventArgs e)
        {
            List<ClassicErrorString> eggs = new List<ClassicErrorString>()
            {
                new ClassicErrorString("test", "Test all of the things")
            };

            UploadLogWindowClassic window = new UploadLogWindowClassic(eggs);
            window.Show();
        }
    }
}
