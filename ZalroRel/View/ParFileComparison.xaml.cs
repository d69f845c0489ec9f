/*
 * Shows two parameter files side by side in a WPF control and highlights where they differ. The
 * constructor builds one row list per side, records both files (which sets Title), loads the XAML
 * and makes the control its own binding source. Compare wraps each file's drive and items, then
 * runs a reusable background CompareWorker. Each result the worker reports reaches the progress
 * handler, which stores it in DiffResults and appends one left row and one right row, colouring
 * the differing fields with the error brushes. When the run ends, both lists are filtered to
 * differences, and scrolling either list moves the other to the same offsets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media;
using System.Runtime.ExceptionServices;
using ParLib;
using ParLib.Compare;
using ParLib.Items;

using ZalroRel.ViewModels;
using ZalroRel.ViewModels.Items;
using ParItemFactory = ZalroRel.ViewModels.Items.ParItemFactory;
using ParLib.Workers;
using ParLib.Compare.Results;
using IxbezaResults = ParLib.Compare.IxbezaResults;

namespace ZalroRel.View
{
    /// <summary>
    /// Interaction logic for ParFileComparison.xaml
    /// </summary>
    public partial class ParFileComparison : UserControl
    {
        /// <summary>
        /// Passed to the constructor of every row item built in the progress handler and to
        /// ParItemFactory.Create, so both sides' rows use the same drive version.
        /// </summary>
        string DriveVersion;
        /// <summary>
        /// Both viewers start as null. ScrollChanged fills them the first time it sees a real
        /// offset change, by searching the visual trees of LeftList and RightList.
        /// </summary>
        ScrollViewer LeftScrollViewer;
        ScrollViewer RightScrollViewer;

        /// <summary>
        /// The setters are protected. Outside code changes a file through SetLeftParFile or
        /// SetRightParFile, which also refresh Title and raise the change events.
        /// </summary>
        public ParFile LeftParFile { get; protected set; }
        public ParFile RightParFile { get; protected set; }

        /// <summary>
        /// The progress handler adds rows to this list and to RightDifferences as a pair each time.
        /// Row i on the left and row i on the right therefore describe the same compared entry.
        /// </summary>
        public ParItemListViewModel LeftDifferences { get; protected set; }
        public ParItemListViewModel RightDifferences { get; protected set; }

        /// <summary>
        /// A setter raises its event only when the new file differs from the old one by != and a
        /// handler is attached. The calls made inside the constructor cannot reach any handler,
        /// because nothing can subscribe before construction ends.
        /// </summary>
        public event ParFileChangedHandler LeftChanged;
        public event ParFileChangedHandler RightChanged;

        /// <summary>
        /// UpdateTitle rewrites this after every file change. It reads "left - right", or "unknown"
        /// when either file is missing.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The constructor builds both brushes from the application settings. Changing them later
        /// affects only rows that are coloured afterwards.
        /// </summary>
        public Brush ErrorForegroundColor { get; set; }

        public Brush ErrorBackgroundColor { get; set; }

        /// <summary>
        /// Null until the first Compare call, which creates the worker and subscribes its handlers.
        /// Later calls only replace its inputs and flag.
        /// </summary>
        private CompareWorker _Worker { get; set; }

        /// <summary>
        /// Holds every result the progress handler receives, including results that produce no row.
        /// Both DiffResult and IxbezaDiffResult objects are added, so both must be assignable to
        /// CompareParameters. Compare clears it at the start of each run.
        /// </summary>
        public List<CompareParameters> DiffResults { get; private set; }

        /// <summary>
        /// Both files must be non-null, because their Drive properties are read at once. Title is
        /// computed before InitializeComponent and before DataContext is set, so bindings to this
        /// control already see the final title when they first evaluate.
        /// </summary>
        public ParFileComparison(string driveVersion, ParFile left, ParFile right)
        {
            this.DriveVersion = driveVersion;

            ErrorForegroundColor = new SolidColorBrush(ZalroRel.Properties.Settings.Default.ErrorForeground);
            ErrorBackgroundColor = new SolidColorBrush(ZalroRel.Properties.Settings.Default.ErrorBackground);

            // The row lists are built before SetLeftParFile and SetRightParFile run. The progress
            // handler can then rely on them being present.
            LeftDifferences = new ParItemListViewModel(left.Drive, true);
            RightDifferences = new ParItemListViewModel(right.Drive, true);

            DiffResults = new List<CompareParameters>();

            // Sets both files and the title. No LeftChanged or RightChanged handler can be
            // attached yet, so no event is raised here.
            SetLeftParFile(left);
            SetRightParFile(right);

            InitializeComponent();

            // Makes the control's own properties, such as Title, LeftDifferences and
            // RightDifferences, the binding source for the XAML.
            this.DataContext = this;
        }

        /// <summary>
        /// Null is accepted. The title then becomes "unknown", and Compare will throw until a file
        /// is set again.
        /// </summary>
        public void SetLeftParFile(ParFile parfile)
        {
            var oldValue = this.LeftParFile;

            this.LeftParFile = parfile;

            UpdateTitle();

            // The old value is captured before the assignment so it can be compared here. Setting
            // the same file twice refreshes the title but raises no event.
            if (this.LeftChanged != null && oldValue != this.LeftParFile)
            {
                this.LeftChanged(this, this.LeftParFile);
            }
        }

        public void SetRightParFile(ParFile parfile)
        {
            var oldValue = this.RightParFile;

            this.RightParFile = parfile;

            UpdateTitle();

            if (this.RightChanged != null && oldValue != this.RightParFile)
            {
                this.RightChanged(this, this.RightParFile);
            }
        }

        /// <summary>
        /// Each side is named by the file name of its path, or by its drive's name when the path is
        /// null or empty. For example, a left path ending in "a.par" and a right side with no path
        /// on a drive named "D2" give "a.par - D2".
        /// </summary>
        protected void UpdateTitle()
        {
            string left_Title = null, right_Title = null;

            if (this.LeftParFile != null)
            {
                if (!String.IsNullOrEmpty(this.LeftParFile.Path))
                {
                    left_Title = Path.GetFileName(this.LeftParFile.Path);
                }
                else
                {
                    // This is the path-less case, such as a file read directly from a drive. Drive
                    // must be non-null here.
                    left_Title = this.LeftParFile.Drive.Name;
                }
            }

            if (this.RightParFile != null)
            {
                if (!String.IsNullOrEmpty(this.RightParFile.Path))
                {
                    right_Title = Path.GetFileName(this.RightParFile.Path);
                }
                else
                {
                    right_Title = this.RightParFile.Drive.Name;
                }
            }

            // A title is only built when both sides have a name. If either file is null, the title
            // is "unknown".
            if (left_Title != null && right_Title != null)
            {
                this.Title = String.Format("{0} - {1}", left_Title, right_Title);
            }
            else
            {
                this.Title = "unknown";
            }
        }

        /// <summary>
        /// Keeps the two lists scrolled together. Whichever list scrolled, the other list's viewer
        /// is moved to the same vertical and horizontal offsets.
        /// </summary>
        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // WPF also raises ScrollChanged when only the extent or viewport changes, with zero
            // offset change. Those events are ignored so they cannot trigger a scroll on the other
            // list.
            if (e.VerticalChange == 0.0 && e.HorizontalChange == 0.0)
            {
                return;
            }

            // The viewers are looked up here rather than in the constructor because they live
            // inside the lists' templates. Those templates exist only after the visual tree has
            // been built.
            if (this.LeftScrollViewer == null)
            {
                this.LeftScrollViewer = GetVisualChild<ScrollViewer>(LeftList);
            }

            if (this.RightScrollViewer == null)
            {
                this.RightScrollViewer = GetVisualChild<ScrollViewer>(RightList);
            }

            // Any sender other than LeftList is treated as the right list.
            if (sender == this.LeftList)
            {
                this.RightScrollViewer.ScrollToVerticalOffset(e.VerticalOffset);

                this.RightScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
            }
            else
            {
                this.LeftScrollViewer.ScrollToVerticalOffset(e.VerticalOffset);

                this.LeftScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
            }
        }

        /// <summary>
        /// Searches depth-first and returns the first descendant of type T. Each child is checked
        /// first, then its own subtree, before the next sibling is tried. For example, with parent,
        /// Border, then ScrollViewer, the Border does not match, the recursion finds the
        /// ScrollViewer and the loop stops. The result is null when no match exists.
        /// </summary>
        private T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);

                child = v as T;

                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }

                if (child != null)
                {
                    break;
                }
            }

            return child;
        }

        /// <summary>
        /// Requires both files, otherwise it throws InvalidOperationException. Results arrive later
        /// through callback_Worker_ProgressChanged, one at a time.
        /// </summary>
        public void Compare(bool compareFirmwareWithPositionString = false)
        {
            if (LeftParFile == null)
            {
                throw new InvalidOperationException("Left file is not opened");
            }

            if (RightParFile == null)
            {
                throw new InvalidOperationException("Right file is not opened");
            }

            // Only Drive and Items are handed to the worker. The logic function lists that the
            // progress handler needs are read later from LeftParFile and RightParFile.
            ParxFile leftFile = new ParxFile() { Drive = LeftParFile.Drive, Items = LeftParFile.Items },
                rightFile = new ParxFile() { Drive = RightParFile.Drive, Items = RightParFile.Items };

            // The worker is created once and then reused with new inputs and the new
            // compareFirmwareWithPositionString flag. Progress and completion handlers are
            // attached only on creation, so repeated comparisons do not subscribe twice.
            if (_Worker == null)
            {
                _Worker = new CompareWorker(leftFile, rightFile, compareFirmwareWithPositionString);

                _Worker.ProgressChanged += callback_Worker_ProgressChanged;
                _Worker.RunWorkerCompleted += callback_Worker_RunWorkerCompleted;
            }
            else
            {
                _Worker.LeftFile = leftFile;
                _Worker.RightFile = rightFile;
                _Worker.CompareFirmwareWithPositionString = compareFirmwareWithPositionString;
            }

            // Rows and results from an earlier run are cleared, so each run shows only its own.
            DiffResults.Clear();
            LeftDifferences.Items.Clear();
            RightDifferences.Items.Clear();
            // Runs only after the clearing above, so rows from the new run never mix with old
            // ones.
            _Worker.RunWorkerAsync();
        }

        /// <summary>
        /// If the run ended with an error, its message is shown first. Either way the difference
        /// filter is applied to whatever rows arrived, through the same handler as the "show
        /// differences" selection, called with null arguments that it does not use.
        /// </summary>
        private void callback_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }
            SHOW_DIFFERENCES_Selected(this, null);
        }

        /// <summary>
        /// Turns one reported result into a left and a right row. ParLib DiffResult objects are
        /// tried first, and the Ixbeza result family only when UserState is not a DiffResult.
        /// Inside each family the else-if chain picks the first matching result type. A result
        /// whose items are not of the expected par item type is still stored in DiffResults, but
        /// gets no row.
        /// </summary>
        private void callback_Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState != null)
            {
                DiffResult diffResult = e.UserState as DiffResult;

                if (diffResult != null)
                {
                    // Stored before any type check, so DiffResults also keeps results that produce
                    // no row.
                    this.DiffResults.Add(diffResult);

                    if (diffResult is NumericResult)
                    {
                        var result = diffResult as NumericResult;
                        // Only one side needs to be a NumericParItem. The other side may be
                        // another type or null; its as cast then gives null, and that null is
                        // passed on to the NumericItem constructor.
                        if (result.Left is NumericParItem || result.Right is NumericParItem)
                        {
                            var numericParItemLeft = result.Left as NumericParItem;
                            var numericParItemRight = result.Right as NumericParItem;

                            var itemLeft = new NumericItem(this.DriveVersion, numericParItemLeft, result.LeftUnits, true);
                            var itemRight = new NumericItem(this.DriveVersion, numericParItemRight, result.RightUnits, true);

                            // Only the DiffResult is passed to the palette helper, so its
                            // default-value check, which reads only the Ixbeza result, never
                            // applies to these rows.
                            itemLeft.IsReadOnly = true;
                            itemRight.IsReadOnly = true;
                            SetNumericItemPallete(itemLeft, itemRight, result);

                            // Both rows take the same flag from the one result.
                            itemLeft.IsDifferent = result.HasDifferences;
                            itemRight.IsDifferent = result.HasDifferences;

                            this.LeftDifferences.Items.Add(itemLeft);
                            this.RightDifferences.Items.Add(itemRight);
                            return;
                        }
                    }

                    else if (diffResult is ListResult)
                    {
                        var result = diffResult as ListResult;
                        if (result.Left is ListParItem || result.Right is ListParItem)
                        {
                            var listParItemLeft = result.Left as ListParItem;
                            var listParItemRight = result.Right as ListParItem;

                            // List rows are disabled through IsEnabled rather than marked
                            // read-only as the numeric and logic rows are.
                            var itemLeft = new ListItem(this.DriveVersion, listParItemLeft, true);
                            var itemRight = new ListItem(this.DriveVersion, listParItemRight, true);
                            itemLeft.IsEnabled = false;
                            itemRight.IsEnabled = false;

                            // PALETTE_DEFAULT is set before the difference colors, so the error
                            // brushes set below override it.
                            itemLeft.SetColorPalette(ListItem.PALETTE_DEFAULT);
                            itemRight.SetColorPalette(ListItem.PALETTE_DEFAULT);

                            if (result.IsNameDifferent)
                            {
                                itemLeft.NameLabelForeground = this.ErrorForegroundColor;
                                itemRight.NameLabelForeground = this.ErrorForegroundColor;
                                itemLeft.NameForeground = this.ErrorForegroundColor;
                                itemRight.NameForeground = this.ErrorForegroundColor;
                                itemLeft.NameBackground = this.ErrorBackgroundColor;
                                itemRight.NameBackground = this.ErrorBackgroundColor;
                            }

                            if (result.IsValueDifferent)
                            {
                                itemLeft.ValueLabelForeground = this.ErrorForegroundColor;
                                itemRight.ValueLabelForeground = this.ErrorForegroundColor;
                                itemLeft.ValueForeground = this.ErrorForegroundColor;
                                itemRight.ValueForeground = this.ErrorForegroundColor;
                                itemLeft.ValueBackground = this.ErrorBackgroundColor;
                                itemRight.ValueBackground = this.ErrorBackgroundColor;

                                // The selected list position is coloured only when both sides have
                                // one. If either side is null, neither position is coloured.
                                var positionLeft = itemLeft.SelectedPosition;
                                var positionRight = itemRight.SelectedPosition;
                                if (positionLeft != null && positionRight != null)
                                {
                                    positionLeft.NameForeground = this.ErrorForegroundColor;
                                    positionRight.NameForeground = this.ErrorForegroundColor;
                                    positionLeft.NameBackground = this.ErrorBackgroundColor;
                                    positionRight.NameBackground = this.ErrorBackgroundColor;
                                }
                            }

                            itemLeft.IsDifferent = result.HasDifferences;
                            itemRight.IsDifferent = result.HasDifferences;

                            this.LeftDifferences.Items.Add(itemLeft);
                            this.RightDifferences.Items.Add(itemRight);

                            return;
                        }
                    }

                    else if (diffResult is LogicResult)
                    {
                        // Unlike list and logic-conf rows, logic rows get no SetColorPalette call.
                        // Only the name and value brushes set below change their look.
                        var result = diffResult as LogicResult;
                        if (result.Left is LogicParItem || result.Right is LogicParItem)
                        {
                            var logicParItemLeft = result.Left as LogicParItem;
                            var logicParItemRight = result.Right as LogicParItem;

                            var itemLeft = new LogicItem(this.DriveVersion, logicParItemLeft);
                            var itemRight = new LogicItem(this.DriveVersion, logicParItemRight);

                            itemLeft.IsReadOnly = true;
                            itemRight.IsReadOnly = true;

                            if (result.IsNameDifferent)
                            {
                                itemLeft.NameLabelForeground = this.ErrorForegroundColor;
                                itemRight.NameLabelForeground = this.ErrorForegroundColor;
                                itemLeft.NameForeground = this.ErrorForegroundColor;
                                itemRight.NameForeground = this.ErrorForegroundColor;
                                itemLeft.NameBackground = this.ErrorBackgroundColor;
                                itemRight.NameBackground = this.ErrorBackgroundColor;
                            }

                            if (result.IsValueDifferent)
                            {
                                itemLeft.ValueLabelForeground = this.ErrorForegroundColor;
                                itemRight.ValueLabelForeground = this.ErrorForegroundColor;
                                itemLeft.ValueForeground = this.ErrorForegroundColor;
                                itemRight.ValueForeground = this.ErrorForegroundColor;
                                itemLeft.ValueBackground = this.ErrorBackgroundColor;
                                itemRight.ValueBackground = this.ErrorBackgroundColor;
                            }

                            itemLeft.IsDifferent = result.HasDifferences;
                            itemRight.IsDifferent = result.HasDifferences;

                            this.LeftDifferences.Items.Add(itemLeft);
                            this.RightDifferences.Items.Add(itemRight);

                            return;
                        }
                    }

                    else if (diffResult is LogicConfResult)
                    {
                        var result = diffResult as LogicConfResult;
                        if (result.Left is LogicConfParItem || result.Right is LogicConfParItem)
                        {
                            var logicParItemLeft = result.Left as LogicConfParItem;
                            var logicParItemRight = result.Right as LogicConfParItem;

                            var itemLeft = new LogicConfItem(this.DriveVersion, logicParItemLeft);
                            var itemRight = new LogicConfItem(this.DriveVersion, logicParItemRight);

                            // Temporary function items built from each side's selected item. They
                            // are replaced below by the entry with the same name from that side's
                            // LogicFuncs, so SelectedItem is an object that is actually in Items.
                            // The first match wins; with no match the temporary item stays
                            // selected.
                            var funcLeft = new LogicFuncItem(this.DriveVersion, result.LeftSelectedItem);
                            var funcRight = new LogicFuncItem(this.DriveVersion, result.RightSelectedItem);
                            foreach (var item in this.LeftParFile.LogicFuncs)
                            {
                                if (item.Name.Equals(funcLeft.Name))
                                {
                                    funcLeft = item;
                                    break;
                                }
                            }
                            foreach (var item in this.RightParFile.LogicFuncs)
                            {
                                if (item.Name.Equals(funcRight.Name))
                                {
                                    funcRight = item;
                                    break;
                                }
                            }

                            // Items is assigned before SelectedItem, so the selection refers to an
                            // entry of the newly set list.
                            itemLeft.Items = this.LeftParFile.LogicFuncs;
                            itemRight.Items = this.RightParFile.LogicFuncs;
                            itemLeft.SelectedItem = funcLeft;
                            itemRight.SelectedItem = funcRight;

                            itemLeft.IsEnabled = false;
                            itemRight.IsEnabled = false;

                            itemLeft.SetColorPalette(LogicConfItem.PALETTE_DEFAULT);
                            itemRight.SetColorPalette(LogicConfItem.PALETTE_DEFAULT);

                            if (result.IsNameDifferent)
                            {
                                itemLeft.NameLabelForeground = this.ErrorForegroundColor;
                                itemRight.NameLabelForeground = this.ErrorForegroundColor;
                                itemLeft.NameForeground = this.ErrorForegroundColor;
                                itemRight.NameForeground = this.ErrorForegroundColor;
                                itemLeft.NameBackground = this.ErrorBackgroundColor;
                                itemRight.NameBackground = this.ErrorBackgroundColor;
                            }

                            if (result.IsValueDifferent)
                            {
                                itemLeft.ValueLabelForeground = this.ErrorForegroundColor;
                                itemRight.ValueLabelForeground = this.ErrorForegroundColor;
                                itemLeft.ValueForeground = this.ErrorForegroundColor;
                                itemRight.ValueForeground = this.ErrorForegroundColor;
                                itemLeft.ValueBackground = this.ErrorBackgroundColor;
                                itemRight.ValueBackground = this.ErrorBackgroundColor;
                            }

                            // A different selected function gets the same value colouring as a
                            // value difference. When funcLeft or funcRight came from a file's
                            // LogicFuncs, the brushes are also set on that shared entry, so it
                            // shows coloured wherever that list is displayed.
                            if (result.IsSelectedItemDifferent)
                            {
                                itemLeft.ValueLabelForeground = this.ErrorForegroundColor;
                                itemRight.ValueLabelForeground = this.ErrorForegroundColor;
                                itemLeft.ValueForeground = this.ErrorForegroundColor;
                                itemRight.ValueForeground = this.ErrorForegroundColor;
                                itemLeft.ValueBackground = this.ErrorBackgroundColor;
                                itemRight.ValueBackground = this.ErrorBackgroundColor;

                                funcLeft.NameBackground = this.ErrorBackgroundColor;
                                funcLeft.NameForeground = this.ErrorForegroundColor;
                                funcRight.NameBackground = this.ErrorBackgroundColor;
                                funcRight.NameForeground = this.ErrorForegroundColor;
                            }

                            itemLeft.IsDifferent = result.HasDifferences;
                            itemRight.IsDifferent = result.HasDifferences;

                            this.LeftDifferences.Items.Add(itemLeft);
                            this.RightDifferences.Items.Add(itemRight);
                            return;
                        }
                    }

                    else if (diffResult is DoesNotExistResult)
                    {
                        // No par-item type check and no colouring are done here.
                        // ParItemFactory.Create builds a row for each side from whatever Left and
                        // Right hold, and the flow then reaches the end of the handler without a
                        // return.
                        var result = diffResult as DoesNotExistResult;

                        var itemLeft = ParItemFactory.Create(diffResult.Left, this.DriveVersion);
                        var itemRight = ParItemFactory.Create(diffResult.Right, this.DriveVersion);

                        itemLeft.IsDifferent = result.HasDifferences;
                        itemRight.IsDifferent = result.HasDifferences;

                        this.LeftDifferences.Items.Add(itemLeft);
                        this.RightDifferences.Items.Add(itemRight);
                    }

                    else if (diffResult is IncompatibleTypesResult)
                    {
                        // Only pairs where one side is a LogicConfParItem are shown. That side is
                        // built as a logic-conf row using result.SelectedItem, and the other side
                        // is cast to ListParItem, which gives null for any other type. If neither
                        // side is a LogicConfParItem, no row is added.
                        var result = diffResult as IncompatibleTypesResult;
                        if (result != null)
                        {
                            if (result.Left is LogicConfParItem)
                            {
                                var logicParItemLeft = result.Left as LogicConfParItem;
                                var itemLeft = new LogicConfItem(this.DriveVersion, logicParItemLeft);
                                var funcLeft = new LogicFuncItem(this.DriveVersion, result.SelectedItem);
                                foreach (var item in this.LeftParFile.LogicFuncs)
                                {
                                    if (item.Name.Equals(funcLeft.Name))
                                    {
                                        funcLeft = item;
                                        break;
                                    }
                                }

                                itemLeft.Items = this.LeftParFile.LogicFuncs;
                                itemLeft.SelectedItem = funcLeft;

                                var listParItemRight = result.Right as ListParItem;
                                var itemRight = new ListItem(this.DriveVersion, listParItemRight, true);

                                itemLeft.IsEnabled = false;
                                itemRight.IsEnabled = false;

                                // For incompatible types only the name backgrounds are coloured,
                                // and no palette is applied.
                                itemLeft.NameBackground = this.ErrorBackgroundColor;
                                itemRight.NameBackground = this.ErrorBackgroundColor;

                                itemLeft.IsDifferent = result.HasDifferences;
                                itemRight.IsDifferent = result.HasDifferences;

                                this.LeftDifferences.Items.Add(itemLeft);
                                this.RightDifferences.Items.Add(itemRight);
                                return;
                            }
                            // The mirror case: the left side is treated as a list item and the
                            // right side as a logic-conf row, using the right file's LogicFuncs.
                            if (result.Right is LogicConfParItem)
                            {
                                var listParItemLeft = result.Left as ListParItem;
                                var itemLeft = new ListItem(this.DriveVersion, listParItemLeft, true);

                                var logicParItemRight = result.Right as LogicConfParItem;
                                var itemRight = new LogicConfItem(this.DriveVersion, logicParItemRight);
                                var funcRight = new LogicFuncItem(this.DriveVersion, result.SelectedItem);
                                foreach (var item in this.RightParFile.LogicFuncs)
                                {
                                    if (item.Name.Equals(funcRight.Name))
                                    {
                                        funcRight = item;
                                        break;
                                    }
                                }

                                itemRight.Items = this.RightParFile.LogicFuncs;
                                itemRight.SelectedItem = funcRight;

                                itemLeft.IsEnabled = false;
                                itemRight.IsEnabled = false;

                                itemLeft.NameBackground = this.ErrorBackgroundColor;
                                itemRight.NameBackground = this.ErrorBackgroundColor;

                                itemLeft.IsDifferent = result.HasDifferences;
                                itemRight.IsDifferent = result.HasDifferences;

                                this.LeftDifferences.Items.Add(itemLeft);
                                this.RightDifferences.Items.Add(itemRight);
                                return;
                            }

                        }
                    }
                }

                else
                {
                    // Reached only when UserState is not a DiffResult. These results use M1000 par
                    // item types, and the row constructors receive false where the other family
                    // passes true.
                    IxbezaResults.IxbezaDiffResult ixbezaDiffResult = e.UserState as IxbezaResults.IxbezaDiffResult;

                    if (ixbezaDiffResult != null)
                    {
                        this.DiffResults.Add(ixbezaDiffResult);

                        // This numeric branch has no par-item type check. Items that are not
                        // M1000NumericParItem become null through the as casts.
                        if (ixbezaDiffResult is IxbezaResults.NumericResult)
                        {
                            var result = ixbezaDiffResult as IxbezaResults.NumericResult;
                            var numericParItemLeft = result.Left as M1000NumericParItem;
                            var numericParItemRight = result.Right as M1000NumericParItem;

                            var itemLeft = new NumericItem(this.DriveVersion, numericParItemLeft, result.LeftUnits, false);
                            var itemRight = new NumericItem(this.DriveVersion, numericParItemRight, result.RightUnits, false);

                            itemLeft.IsReadOnly = true;
                            itemRight.IsReadOnly = true;
                            // Passing the Ixbeza result as the fourth argument lets the
                            // default-value check in the palette helper apply to these rows.
                            SetNumericItemPallete(itemLeft, itemRight, null, result);

                            itemLeft.IsDifferent = result.HasDifferences;
                            itemRight.IsDifferent = result.HasDifferences;

                            this.LeftDifferences.Items.Add(itemLeft);
                            this.RightDifferences.Items.Add(itemRight);
                            return;
                        }

                        else if (ixbezaDiffResult is IxbezaResults.ListResult)
                        {
                            var result = ixbezaDiffResult as IxbezaResults.ListResult;
                            // Needs only one side to be an M1000ListParItem, as in the other
                            // family's list branch. Otherwise no row is added.
                            if (result.Left is M1000ListParItem || result.Right is M1000ListParItem)
                            {
                                var listParItemLeft = result.Left as M1000ListParItem;
                                var listParItemRight = result.Right as M1000ListParItem;

                                var itemLeft = new ListItem(this.DriveVersion, listParItemLeft, false);
                                var itemRight = new ListItem(this.DriveVersion, listParItemRight, false);
                                itemLeft.IsEnabled = false;
                                itemRight.IsEnabled = false;

                                itemLeft.SetColorPalette(ListItem.PALETTE_DEFAULT);
                                itemRight.SetColorPalette(ListItem.PALETTE_DEFAULT);

                                if (result.IsNameDifferent)
                                {
                                    itemLeft.NameLabelForeground = this.ErrorForegroundColor;
                                    itemRight.NameLabelForeground = this.ErrorForegroundColor;
                                    itemLeft.NameForeground = this.ErrorForegroundColor;
                                    itemRight.NameForeground = this.ErrorForegroundColor;
                                    itemLeft.NameBackground = this.ErrorBackgroundColor;
                                    itemRight.NameBackground = this.ErrorBackgroundColor;
                                }

                                if (result.IsValueDifferent)
                                {
                                    itemLeft.ValueLabelForeground = this.ErrorForegroundColor;
                                    itemRight.ValueLabelForeground = this.ErrorForegroundColor;
                                    itemLeft.ValueForeground = this.ErrorForegroundColor;
                                    itemRight.ValueForeground = this.ErrorForegroundColor;
                                    itemLeft.ValueBackground = this.ErrorBackgroundColor;
                                    itemRight.ValueBackground = this.ErrorBackgroundColor;

                                    var positionLeft = itemLeft.SelectedPosition;
                                    var positionRight = itemRight.SelectedPosition;
                                    // As in the other list branch, positions are coloured only
                                    // when both sides have a selected position.
                                    if (positionLeft != null && positionRight != null)
                                    {
                                        positionLeft.NameForeground = this.ErrorForegroundColor;
                                        positionRight.NameForeground = this.ErrorForegroundColor;
                                        positionLeft.NameBackground = this.ErrorBackgroundColor;
                                        positionRight.NameBackground = this.ErrorBackgroundColor;
                                    }
                                }

                                itemLeft.IsDifferent = result.HasDifferences;
                                itemRight.IsDifferent = result.HasDifferences;

                                this.LeftDifferences.Items.Add(itemLeft);
                                this.RightDifferences.Items.Add(itemRight);

                                return;
                            }
                        }

                        else if (ixbezaDiffResult is IxbezaResults.DoesNotExistResult)
                        {
                            // Like the DiffResult case, both rows come from ParItemFactory.Create
                            // without colouring, and control then leaves the handler.
                            var result = ixbezaDiffResult as IxbezaResults.DoesNotExistResult;
                            var itemLeft = ParItemFactory.Create(ixbezaDiffResult.Left, this.DriveVersion);
                            var itemRight = ParItemFactory.Create(ixbezaDiffResult.Right, this.DriveVersion);

                            itemLeft.IsDifferent = result.HasDifferences;
                            itemRight.IsDifferent = result.HasDifferences;

                            this.LeftDifferences.Items.Add(itemLeft);
                            this.RightDifferences.Items.Add(itemRight);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes at most one kind of result. Each flag is read from whichever of result and
        /// m1000Result is non-null, and fields without a flag keep their current brushes. For
        /// example, an Ixbeza result with only IsMinimumDifferent and IsDefaultDifferent set
        /// colours just the minimum and default fields on both rows. With both arguments null,
        /// nothing changes.
        /// </summary>
        private void SetNumericItemPallete(NumericItem left, NumericItem right, NumericResult result = null, IxbezaResults.NumericResult m1000Result = null)
        {
            // Name Different
            if ((result != null && result.IsNameDifferent) || (m1000Result != null && m1000Result.IsNameDifferent))
            {
                left.NameLabelForeground = this.ErrorForegroundColor;
                right.NameLabelForeground = this.ErrorForegroundColor;
                left.NameForeground = this.ErrorForegroundColor;
                right.NameForeground = this.ErrorForegroundColor;
                left.NameBackground = this.ErrorBackgroundColor;
                right.NameBackground = this.ErrorBackgroundColor;
            }

            // Value Different
            if ((result != null && result.IsValueDifferent) || (m1000Result != null && m1000Result.IsValueDifferent))
            {
                left.ValueLabelForeground = this.ErrorForegroundColor;
                right.ValueLabelForeground = this.ErrorForegroundColor;
                left.ValueForeground = this.ErrorForegroundColor;
                right.ValueForeground = this.ErrorForegroundColor;
                left.ValueBackground = this.ErrorBackgroundColor;
                right.ValueBackground = this.ErrorBackgroundColor;
            }

            // Minimum Different
            if ((result != null && result.IsMinimumDifferent) || (m1000Result != null && m1000Result.IsMinimumDifferent))
            {
                left.MinimumLabelForeground = this.ErrorForegroundColor;
                right.MinimumLabelForeground = this.ErrorForegroundColor;
                left.MinimumForeground = this.ErrorForegroundColor;
                right.MinimumForeground = this.ErrorForegroundColor;
                left.MinimumBackground = this.ErrorBackgroundColor;
                right.MinimumBackground = this.ErrorBackgroundColor;
            }

            // Maximum Different
            if ((result != null && result.IsMaximumDifferent) || (m1000Result != null && m1000Result.IsMaximumDifferent))
            {
                left.MaximumLabelForeground = this.ErrorForegroundColor;
                right.MaximumLabelForeground = this.ErrorForegroundColor;
                left.MaximumForeground = this.ErrorForegroundColor;
                right.MaximumForeground = this.ErrorForegroundColor;
                left.MaximumBackground = this.ErrorBackgroundColor;
                right.MaximumBackground = this.ErrorBackgroundColor;
            }

            // UnitString Different
            if ((result != null && result.IsUnitStringDifferent) || (m1000Result != null && m1000Result.IsUnitStringDifferent))
            {
                left.UnitStringLabelForeground = this.ErrorForegroundColor;
                right.UnitStringLabelForeground = this.ErrorForegroundColor;
                left.UnitStringForeground = this.ErrorForegroundColor;
                right.UnitStringForeground = this.ErrorForegroundColor;
                left.UnitStringBackground = this.ErrorBackgroundColor;
                right.UnitStringBackground = this.ErrorBackgroundColor;
            }

            // Default Different
            if (m1000Result != null && m1000Result.IsDefaultDifferent)
            {
                left.DefaultBackground = this.ErrorBackgroundColor;
                left.DefaultForeground = this.ErrorForegroundColor;
                right.DefaultBackground = this.ErrorBackgroundColor;
                right.DefaultForeground = this.ErrorForegroundColor;
            }
        }

        /// <summary>
        /// Applies FilterByDifferences to both lists together so they keep matching each other. It
        /// runs from a selection event and from the worker's completion handler.
        /// </summary>
        private void SHOW_DIFFERENCES_Selected(object sender, RoutedEventArgs e)
        {
            this.LeftDifferences.FilterByDifferences();
            this.RightDifferences.FilterByDifferences();
        }

        /// <summary>
        /// The filter is cleared on both lists before ShowAll is called on them, the same order for
        /// each side.
        /// </summary>
        private void SHOW_ALL_Selected(object sender, RoutedEventArgs e)
        {
            this.LeftDifferences.ClearFilter();
            this.RightDifferences.ClearFilter();
            this.LeftDifferences.ShowAll();
            this.RightDifferences.ShowAll();
        }
    }
}
