/*
 * Shows two parameter files side by side with their differences. Picking a file in either
 * selection control starts opening it in the background. Once both sides are open, the Opened
 * callback asks for confirmation if the drive names differ and then calls Compare. Compare runs a
 * CompareWorker that reports one DiffResult per progress event. The progress handler keeps every
 * result in DiffResults and turns each differing one into a SideBySideComparison row in Diffs,
 * with the differing fields red on pink. Title tracks the two file names.
 */
using ParLib;
using ParLib.Compare;
using ParLib.Compare.Results;
using ParLib.Drives;
using ParLib.Items;
using ParLib.Workers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalroRel.ViewModels;
using ZalroRel.ViewModels.Items;
using ParItemFactory = ZalroRel.ViewModels.Items.ParItemFactory;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace ZalroRel.View
{
    /// <summary>
    /// View for comparing two par files.
    /// The contents is not saved to the file.
    /// </summary>
    public partial class ParFileDiff : UserControl, INotifyPropertyChanged
    {
        string _Title;
        public String Title { 
            get
            {
                return _Title;
            }
            // Raises the change notification so anything bound to Title, such as a tab header,
            // picks up the new name.
            set
            {
                this._Title = value;
                this.OnPropertyChanged("Title");
            }
        }

        public ParFile _LeftParfile;
        public ParFile LeftParfile {
            get
            {
                return this._LeftParfile;
            }
            // Copies the file's path into the left selection control with its events off, so
            // writing the path does not call back into callback_LeftFileSelection_PropertyChanged
            // and reopen the same file. Assigning null leaves the control's old path in place but
            // still turns this side of the title into "?".
            set
            {
                this._LeftParfile = value;
                if (value != null)
                {
                    this.LeftFileSelection.IsPropertyChangedEventsEnabled = false;
                    this.LeftFileSelection.Path = value.Path;
                    this.LeftFileSelection.IsPropertyChangedEventsEnabled = true;
                }
                this.OnPropertyChanged("LeftParfile");
                this.UpdateTitle();
            }
        }

        public ParFile _RightParfile;
        public ParFile RightParfile
        {
            get
            {
                return this._RightParfile;
            }
            // Same as the left side: the path is mirrored with events off, then notification and
            // title update follow.
            set
            {
                this._RightParfile = value;
                if (value != null)
                {
                    this.RightFileSelection.IsPropertyChangedEventsEnabled = false;
                    this.RightFileSelection.Path = value.Path;
                    this.RightFileSelection.IsPropertyChangedEventsEnabled = true;
                }
                this.OnPropertyChanged("RightParfile");
                this.UpdateTitle();
            }
        }

        /// <summary>
        /// Results a list of diffs that is displayed in this view.
        /// </summary>
        public ObservableCollection<SideBySideComparison> Diffs { get; set; }

        /// <summary>
        /// All Diff-Objects as returned by the <see cref="CompareWorker"/>.
        /// </summary>
        public List<DiffResult> DiffResults { get; private set; }

        /// <summary>
        /// Kept across comparisons so that an idle worker can be reused. Progress from any other
        /// worker is dropped in callback_Worker_ProgressChanged.
        /// </summary>
        private CompareWorker _Worker;

        /// <summary>
        /// Passed to every item view model built for a row.
        /// </summary>
        private string DriveVersion;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The selection controls exist only after InitializeComponent, so their dialogs and
        /// handlers are wired after it. DataContext is set last, to this view itself.
        /// </summary>
        public ParFileDiff(string DriveVersion)
        {
            this.DriveVersion = DriveVersion;
            this.Diffs = new ObservableCollection<SideBySideComparison>();
            this.DiffResults = new List<DiffResult>();

            InitializeComponent();

            this.LeftFileSelection.Dialog = DialogFactory.createParOpenFileDialog();
            this.RightFileSelection.Dialog = DialogFactory.createParOpenFileDialog();

            this.LeftFileSelection.PropertyChanged += this.callback_LeftFileSelection_PropertyChanged;
            this.RightFileSelection.PropertyChanged += this.callback_RightFileSelection_PropertyChanged;

            this.DataContext = this;
        }

        /// <summary>
        /// Updates the title of the view
        /// </summary>
        protected void UpdateTitle()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.LeftParfile == null ? "?" : Path.GetFileName( this.LeftParfile.Path ));
            sb.Append(" - ");
            sb.Append(this.RightParfile == null ? "?" : Path.GetFileName( this.RightParfile.Path ));
            this.Title = sb.ToString();
        }

        /// <summary>
        /// Updates the comparsion.
        /// </summary>
        public void Compare()
        {
            
            // Both checks run before anything is cleared, so a failed call leaves the previous
            // rows and results in place.
            if (this.LeftParfile == null)
            {
                throw new InvalidOperationException("Left file is not opened");
            }

            if (this.RightParfile == null)
            {
                throw new InvalidOperationException("Right file is not opened");
            }

            // Both lists are emptied before the new run, so rows from an earlier comparison never
            // mix with new ones.
            this.Diffs.Clear();
            this.DiffResults.Clear();

            // The worker compares ParxFile objects built from each side's drive and items, not the
            // ParFile objects themselves.
            var leftParfile = new ParxFile(this.LeftParfile.Drive, this.LeftParfile.Items);
            var rightParfile = new ParxFile(this.RightParfile.Drive, this.RightParfile.Items);
            // An idle worker is reused and only its files are swapped, so its event handlers are
            // attached once. A worker still busy with an earlier comparison is cancelled and a new
            // one takes the files, as does a left drive of the other family, because the worker
            // picks its compare routine from the left drive when it is made.
            if (this._Worker == null || this._Worker.IsBusy || this._Worker.LeftFile.Drive.IsIxbeza != leftParfile.Drive.IsIxbeza)
            {
                this._Worker?.CancelAsync();
                this._Worker = new CompareWorker(leftParfile, rightParfile);
                this._Worker.ProgressChanged += this.callback_Worker_ProgressChanged;
                this._Worker.RunWorkerCompleted += this.callback_Worker_RunWorkerCompleted;
            } else
            {
                this._Worker.LeftFile = leftParfile;
                this._Worker.RightFile = rightParfile;
            }

            
            // The run continues in the background. Rows arrive through
            // callback_Worker_ProgressChanged as each result is reported.
            this._Worker.RunWorkerAsync();
        }

        /// <summary>
        /// Only an error gets handling here, because rows were already added as progress arrived.
        /// Unlike progress, completion is not filtered by sender, so an error from a replaced
        /// worker still shows a message.
        /// </summary>
        private void callback_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }
        }

        /// <summary>
        /// Each progress report carries one DiffResult. Every result is kept in DiffResults, but
        /// only those with differences become rows in Diffs. Reports from a replaced worker are
        /// ignored.
        /// </summary>
        private void callback_Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (sender == this._Worker && e.UserState != null && e.UserState is DiffResult)
            {
                var diff = e.UserState as DiffResult;
                this.DiffResults.Add(diff);
                // Results without differences end here after being recorded. Example: comparing
                // 300 parameters of which 4 differ leaves 300 entries in DiffResults and 4 rows in
                // Diffs.
                if (!diff.HasDifferences)
                {
                    return;
                }

                SideBySideComparison compareItem = null;

                // The result's type picks the view models for the row. In each branch a row is
                // built only when at least one side holds the matching par item type. The side
                // that does not becomes null through the as cast and is passed on as null.
                if (diff is NumericResult)
                {
                    var numericDiff = diff as NumericResult;

                    if (numericDiff.Left is NumericParItem || numericDiff.Right is NumericParItem) {

                        var leftNumericParItem = numericDiff.Left as NumericParItem;
                        var rightNumericParItem = numericDiff.Right as NumericParItem;

                        // Units come from the result separately for each side, so the two sides
                        // can show different units.
                        var leftNumericItem = new NumericItem(this.DriveVersion, leftNumericParItem, numericDiff.LeftUnits, true);
                        var rightNumericItem = new NumericItem(this.DriveVersion, rightNumericParItem, numericDiff.RightUnits, true); 

                        compareItem = new SideBySideComparison(leftNumericItem, rightNumericItem);

                        // Each flag colours the same field on both sides: label and text red,
                        // background pink. One result can set several flags, and each is applied
                        // on its own.
                        if (numericDiff.IsNameDifferent)
                        {
                            leftNumericItem.NameLabelForeground = Brushes.Red;
                            rightNumericItem.NameLabelForeground = Brushes.Red;
                            leftNumericItem.NameForeground = Brushes.Red;
                            rightNumericItem.NameForeground = Brushes.Red;
                            leftNumericItem.NameBackground = Brushes.Pink;
                            rightNumericItem.NameBackground = Brushes.Pink;

                        }

                        if (numericDiff.IsValueDifferent)
                        {
                            leftNumericItem.ValueLabelForeground = Brushes.Red;
                            rightNumericItem.ValueLabelForeground = Brushes.Red;
                            leftNumericItem.ValueForeground = Brushes.Red;
                            rightNumericItem.ValueForeground = Brushes.Red;
                            leftNumericItem.ValueBackground = Brushes.Pink;
                            rightNumericItem.ValueBackground = Brushes.Pink;

                        }

                        if (numericDiff.IsMinimumDifferent)
                        {
                            leftNumericItem.MinimumLabelForeground = Brushes.Red;
                            rightNumericItem.MinimumLabelForeground = Brushes.Red;
                            leftNumericItem.MinimumForeground = Brushes.Red;
                            rightNumericItem.MinimumForeground = Brushes.Red;
                            leftNumericItem.MinimumBackground = Brushes.Pink;
                            rightNumericItem.MinimumBackground = Brushes.Pink;
                        }

                        if (numericDiff.IsMaximumDifferent)
                        {
                            leftNumericItem.MaximumLabelForeground = Brushes.Red;
                            rightNumericItem.MaximumLabelForeground = Brushes.Red;
                            leftNumericItem.MaximumForeground = Brushes.Red;
                            rightNumericItem.MaximumForeground = Brushes.Red;
                            leftNumericItem.MaximumBackground = Brushes.Pink;
                            rightNumericItem.MaximumBackground = Brushes.Pink;
                        }

                        if (numericDiff.IsUnitStringDifferent)
                        {
                            leftNumericItem.UnitStringLabelForeground = Brushes.Red;
                            rightNumericItem.UnitStringLabelForeground = Brushes.Red;
                            leftNumericItem.UnitStringForeground = Brushes.Red;
                            rightNumericItem.UnitStringForeground = Brushes.Red;
                            leftNumericItem.UnitStringBackground = Brushes.Pink;
                            rightNumericItem.UnitStringBackground = Brushes.Pink;
                        }
                    }

                }
                else if (diff is ListResult)
                {
                    var listDiff = diff as ListResult;

                    if (listDiff.Left is ListParItem || listDiff.Right is ListParItem)
                    {
                        var leftListParItem = listDiff.Left as ListParItem;
                        var rightListParItem = listDiff.Right as ListParItem;

                        // List rows are built like numeric rows, but without units.
                        var leftListItem = new ListItem(this.DriveVersion, leftListParItem, true);
                        var rightListItem = new ListItem(this.DriveVersion, rightListParItem, true);

                        compareItem = new SideBySideComparison(leftListItem, rightListItem);

                        if (listDiff.IsNameDifferent)
                        {
                            leftListItem.NameLabelForeground = Brushes.Red;
                            rightListItem.NameLabelForeground = Brushes.Red;
                            leftListItem.NameForeground = Brushes.Red;
                            rightListItem.NameForeground = Brushes.Red;
                            leftListItem.NameBackground = Brushes.Pink;
                            rightListItem.NameBackground = Brushes.Pink;

                        }

                        // A value difference also marks the name of each side's SelectedPosition,
                        // not just the value field.
                        if (listDiff.IsValueDifferent)
                        {
                            leftListItem.ValueLabelForeground = Brushes.Red;
                            rightListItem.ValueLabelForeground = Brushes.Red;
                            leftListItem.ValueForeground = Brushes.Red;
                            rightListItem.ValueForeground = Brushes.Red;
                            leftListItem.ValueBackground = Brushes.Pink;
                            rightListItem.ValueBackground = Brushes.Pink;
                            leftListItem.SelectedPosition.NameForeground = Brushes.Red;
                            rightListItem.SelectedPosition.NameForeground = Brushes.Red;
                            leftListItem.SelectedPosition.NameBackground = Brushes.Pink;
                            rightListItem.SelectedPosition.NameBackground = Brushes.Pink;

                        }
                    }

                }
                else if (diff is LogicResult)
                {
                    var logicDiff = diff as LogicResult;

                    if (logicDiff.Left is LogicParItem || logicDiff.Right is LogicParItem)
                    {
                        var leftLogicParItem = logicDiff.Left as LogicParItem;
                        var rightLogicParItem = logicDiff.Right as LogicParItem;

                        // Logic rows are built from the drive version and the par item only.
                        var leftLogicItem = new LogicItem(this.DriveVersion, leftLogicParItem);
                        var rightLogicItem = new LogicItem(this.DriveVersion, rightLogicParItem);

                        compareItem = new SideBySideComparison(leftLogicItem, rightLogicItem);

                        if (logicDiff.IsNameDifferent)
                        {
                            leftLogicItem.NameLabelForeground = Brushes.Red;
                            rightLogicItem.NameLabelForeground = Brushes.Red;
                            leftLogicItem.NameForeground = Brushes.Red;
                            rightLogicItem.NameForeground = Brushes.Red;
                            leftLogicItem.NameBackground = Brushes.Pink;
                            rightLogicItem.NameBackground = Brushes.Pink;

                        }

                        if (logicDiff.IsValueDifferent)
                        {
                            leftLogicItem.ValueLabelForeground = Brushes.Red;
                            rightLogicItem.ValueLabelForeground = Brushes.Red;
                            leftLogicItem.ValueForeground = Brushes.Red;
                            rightLogicItem.ValueForeground = Brushes.Red;
                            leftLogicItem.ValueBackground = Brushes.Pink;
                            rightLogicItem.ValueBackground = Brushes.Pink;
                        }

                    }

                }
                else if (diff is LogicConfResult)
                {
                    var logicConfDiff = diff as LogicConfResult;

                    if (logicConfDiff.Left is LogicConfParItem || logicConfDiff.Right is LogicConfParItem)
                    {
                        var leftLogicConfParItem = logicConfDiff.Left as LogicConfParItem;
                        var rightLogicConfParItem = logicConfDiff.Right as LogicConfParItem;

                        var leftLogicConfItem = new LogicConfItem(this.DriveVersion, leftLogicConfParItem);
                        var rightLogicConfItem = new LogicConfItem(this.DriveVersion, rightLogicConfParItem);

                        // Logic configuration rows carry a second pair of items for the selected
                        // function. They are taken from the result's LeftSelectedItem and
                        // RightSelectedItem and attached as each side's SelectedItem before the
                        // row is made.
                        var leftLogicFuncItem = new LogicFuncItem(this.DriveVersion, logicConfDiff.LeftSelectedItem);
                        var rightLogicFuncItem = new LogicFuncItem(this.DriveVersion, logicConfDiff.RightSelectedItem);

                        leftLogicConfItem.SelectedItem = leftLogicFuncItem;
                        rightLogicConfItem.SelectedItem = rightLogicFuncItem;

                        compareItem = new SideBySideComparison(leftLogicConfItem, rightLogicConfItem);

                        if (logicConfDiff.IsNameDifferent)
                        {
                            leftLogicConfItem.NameLabelForeground = Brushes.Red;
                            rightLogicConfItem.NameLabelForeground = Brushes.Red;
                            leftLogicConfItem.NameForeground = Brushes.Red;
                            rightLogicConfItem.NameForeground = Brushes.Red;
                            leftLogicConfItem.NameBackground = Brushes.Pink;
                            rightLogicConfItem.NameBackground = Brushes.Pink;

                        }

                        if (logicConfDiff.IsValueDifferent)
                        {
                            leftLogicConfItem.ValueLabelForeground = Brushes.Red;
                            rightLogicConfItem.ValueLabelForeground = Brushes.Red;
                            leftLogicConfItem.ValueForeground = Brushes.Red;
                            rightLogicConfItem.ValueForeground = Brushes.Red;
                            leftLogicConfItem.ValueBackground = Brushes.Pink;
                            rightLogicConfItem.ValueBackground = Brushes.Pink;
                        }

                        // A selected-item difference marks the value fields exactly as a value
                        // difference does, and also marks the names of both selected-function
                        // items.
                        if (logicConfDiff.IsSelectedItemDifferent)
                        {
                            leftLogicConfItem.ValueLabelForeground = Brushes.Red;
                            rightLogicConfItem.ValueLabelForeground = Brushes.Red;
                            leftLogicConfItem.ValueForeground = Brushes.Red;
                            rightLogicConfItem.ValueForeground = Brushes.Red;
                            leftLogicConfItem.ValueBackground = Brushes.Pink;
                            rightLogicConfItem.ValueBackground = Brushes.Pink;
                            leftLogicFuncItem.NameBackground = Brushes.Pink;
                            leftLogicFuncItem.NameForeground = Brushes.Red;
                            rightLogicFuncItem.NameBackground = Brushes.Pink;
                            rightLogicFuncItem.NameForeground = Brushes.Red;
                        }
                    }

                }
                else if (diff is DoesNotExistResult)
                {
                    // A parameter that exists on only one side is built through ParItemFactory
                    // from the raw items, with no field coloured.
                    var leftItem = ParItemFactory.Create(diff.Left, this.DriveVersion);
                    var rightItem = ParItemFactory.Create(diff.Right, this.DriveVersion);
                    compareItem = new SideBySideComparison(leftItem, rightItem);
                }

                // compareItem stays null for a differing result of any other type, and when
                // neither side holds the expected item type. Such results are kept in DiffResults
                // but get no row.
                if (compareItem != null)
                {
                    this.Diffs.Add(compareItem);
                }
            }
        }

        /// <summary>
        /// Opens whatever text the control shows. If the path is rejected, the previous LeftParfile
        /// stays. Otherwise the new file is assigned right after its open starts, before the open
        /// completes.
        /// </summary>
        private void callback_LeftFileSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is FileSelectionControl)
            {
                var parent = sender as FileSelectionControl;
                var parfile = this.openParFileOrDisplayErrorMessage(parent.PathTextBox.Text);
                if (parfile == null)
                {
                    return;
                }
                this.LeftParfile = parfile;
            }

        }

        /// <summary>
        /// Mirrors the left handler for the right side.
        /// </summary>
        private void callback_RightFileSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is FileSelectionControl)
            {
                var parent = sender as FileSelectionControl;
                var parfile = this.openParFileOrDisplayErrorMessage(parent.PathTextBox.Text);
                if (parfile == null)
                {
                    return;
                }
                this.RightParfile = parfile;
            }
        }

        /// <summary>
        /// Returns null when the path is rejected outright. The file itself is read in the
        /// background, so a file that is missing, unreadable or malformed is reported when its
        /// open fails, and it never opens.
        /// </summary>
        private ParFile openParFileOrDisplayErrorMessage(String path)
        {
            var par = new ParFile(path);
            // Both handlers are attached before Open, so they are in place whenever the background
            // open finishes. A failure shows a message naming the path.
            par.Opened += this.callback_ParFile_Opened;
            par.OpenWorkerFailed += () => MessageBox.Show("The file \"" + path + "\" could not be opened.", "Open Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            try
            {
                par.Open();
            }
            catch (ArgumentException ex)
            {
                MessageBox.Show(ex.Message, "Open Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
            return par;
        }

        /// <summary>
        /// The comparison only starts once both sides are set and open. Opened is raised when the
        /// background open completes, after the caller has assigned the file to its side; a side
        /// whose file failed to open holds the comparison back.
        /// </summary>
        private void callback_ParFile_Opened(ParFile par)
        {
            if (this.LeftParfile == null || this.RightParfile == null || !this.LeftParfile.IsOpen || !this.RightParfile.IsOpen)
            {
                return;
            }

            // Drive names are compared as plain strings. On a mismatch only Yes goes ahead; No,
            // Cancel or closing the box leave the view without a new comparison.
            if (this.LeftParfile != null && this.RightParfile != null && !(this.LeftParfile.Drive.Name == this.RightParfile.Drive.Name))
            {
                var result = MessageBox.Show("Files have different drive types. Do you still want to compare?", "Mismatching drive types", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);

                if (result != MessageBoxResult.Yes) return;
            }

                // Runs for whichever side finished opening last. Reopening either file later
                // reruns the comparison against the other side once both are open.
                this.Compare();
        }

        /// <summary>
        /// Raised for Title, LeftParfile and RightParfile.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
