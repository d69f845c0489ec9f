/*
 * Loads a parameter file in the background, keeps its items and file metadata, builds the
 * view-model list the editor binds to, and writes the items back through a save worker. Open picks
 * a legacy or current worker by file extension. The worker's completion handler checks the file's
 * version, copies data off the worker, and builds Parameters through ToViewModels if asked to. It
 * then runs any matching post-open hooks and finally raises Opened. Item change notifications feed
 * IsModified, which Save clears. Close and Save first raise Closing or Saving, and a handler that
 * sets Cancel on the args stops the operation; Saved reports the save worker's error, if any.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using ParLib;
using ParLib.Drives;
using ParLib.Items;
using ParLib.Workers;
using ZalroRel.Hooks;
using ZalroRel.ViewModels.Items;
using ParItem = ZalroRel.ViewModels.Items.ParItem;
using System.Windows;

namespace ZalroRel.ViewModels
{
    public class ParFile
    {
        internal bool noSave = false;

        #region Events
        /// <summary>
        /// Raised at the end of a successful open, after Parameters is built and hooks have run,
        /// with IsOpen already true.
        /// </summary>
        public delegate void ParFileOpenedEventHandler(ParFile par);
        public event ParFileOpenedEventHandler Opened;

        /// <summary>
        /// Raised by Close with the file's Path unless a Closing handler cancels.
        /// </summary>
        public delegate void ParFileClosedEventHandler(string path);
        public event ParFileClosedEventHandler Closed;

        /// <summary>
        /// Raised when the open worker finishes with no ParxFile, or when completion comes from a
        /// worker of an unknown type.
        /// </summary>
        public delegate void ParFileFailedToOpenHandler();
        public event ParFileFailedToOpenHandler OpenWorkerFailed;

        /// <summary>
        /// Handlers can set Cancel on the args to stop Close; IsOpen then stays unchanged and
        /// Closed is not raised.
        /// </summary>
        public delegate void ClosingEventHandler(ParFileEventArgs e);
        public event ClosingEventHandler Closing;

        /// <summary>
        /// Saving can be cancelled the same way as Closing; Saved carries the save worker's Error,
        /// which is null on success.
        /// </summary>
        public delegate void ParFileEventHandler(ParFileEventArgs e);
        public event ParFileEventHandler Saving;
        public event ParFileEventHandler Saved;
        #endregion

        /// <summary>
        /// Set from the worker before the version check, so it is assigned even when the user then
        /// declines a newer file and the other properties are left unset.
        /// </summary>
        public ParxFile Parx { get; private set; }

        public Drive Drive { get; private set; }

        public string Path { get; private set; }

        public ObservableCollection<ParItem> Parameters { get; private set; }

        public ObservableCollection<LogicFuncItem> LogicFuncs { get; private set; }

        /// <summary>
        /// List of the ParItems in the opened par file.
        /// </summary>
        public List<ParLib.Items.ParItem> Items { get; private set; }
        public List<LogicFuncParItem> LogicFuncItems { get; private set; }

        /// <summary>
        /// Set to true by any item's IsModified notification and cleared by Save.
        /// </summary>
        public bool IsModified { get; set; }

        /// <summary>
        /// This value and the database and creation values below are read only when opening the
        /// current format, and Save passes them back unchanged to SaveWorker; a legacy open does
        /// not assign them.
        /// </summary>
        public string OriginalZalroRelVersion { get; private set; }

        public string DBVersionNumber { get; private set; }

        public string DBVersionHash { get; private set; }

        /// <summary>
        /// Version recorded in the opened file, not the running program; Save writes the running
        /// assembly version instead.
        /// </summary>
        public string ZalroRelVersion { get; private set; }

        /// <summary>
        /// When the par file was created.
        /// </summary>
        public string TimeCreated { get; private set; }

        /// <summary>
        /// True once the open completion handler finishes, and false again after an uncancelled
        /// Close.
        /// </summary>
        public bool IsOpen { get; protected set; }

        /// <summary>
        /// Determines whether all parameter values are valid.
        /// </summary>
        public bool AllAreValid
        {
            get
            {
                // M1000 and HPV1000 drives are checked against metric limits only and do not
                // consult the ignore-range table. An item whose MetricMax is not above MetricMin
                // counts as valid: Value 5 with limits 0..0 passes, while limits 0..3 fail.
                if (Drive is M1000 || Drive is HPV1000)
                {
                    foreach (var par in Items)
                    {
                        var n = par as NumericParItem;
                        if (n != null)
                        {
                            if (n.Value < n.MetricMin || n.Value > n.MetricMax)
                            {
                                if (n.MetricMax > n.MetricMin)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Other drives use the file's unit selection to pick metric or English limits,
                    // and an out-of-range item still passes if ParameterAcceptable exempts it. Any
                    // other unit selection skips every check and returns true.
                    var unitSelect = ParLib.ParUtilities.FindUnitSelect(Parx);
                    switch (unitSelect)
                    {
                        case UnitSelection.Metric:
                            {
                                foreach (var par in Items)
                                {
                                    var n = par as NumericParItem;
                                    if (n != null)
                                    {
                                        if (n.Value < n.MetricMin || n.Value > n.MetricMax)
                                        {
                                            if (!ParameterAcceptable(n))
                                            {
                                                return false;
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        case UnitSelection.English:
                            {
                                foreach (var par in Items)
                                {
                                    var n = par as NumericParItem;
                                    if (n != null)
                                    {
                                        if (n.Value < n.EnglishMin || n.Value > n.EnglishMax)
                                        {
                                            if (!ParameterAcceptable(n))
                                            {
                                                return false;
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Decides whether an out-of-range item is exempt, using a table keyed by trimmed
        /// lower-case names. A null table exempts nothing. An entry with a null value exempts any
        /// value, and a non-null entry exempts only that exact value. The item's own name is tried
        /// first, then each alias in the order GetAliases yields them, and the first key found
        /// decides.
        /// </summary>
        private bool ParameterAcceptable(NumericParItem Item)
        {
            var ignoreRanges = ParLib.ParUtilities.IgnoreParameterRanges;
            if (ignoreRanges == null)
            {
                return false;
            }

            // Example: an item named " A1 " is looked up as "a1"; an entry "a1" mapped to 7
            // exempts it only while its Value is 7.
            if (ignoreRanges.TryGetValue(Item.Name.Trim().ToLower(), out var value))
            {
                if (value != null && value != Item.Value)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            foreach (var n in ParUtilities.GetAliases(Item.Name))
            {
                if (ignoreRanges.TryGetValue(n.Trim().ToLower(), out value))
                {
                    if (value != null && value != Item.Value)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;

        }

        /// <summary>
        /// Hooks that will be called after the parameter is open and safetly loaded into the GUI
        /// </summary>
        public Dictionary<string, ZalroRel.Hooks.ParameterHook> PostParFileOpenHooks { get; set; } = null;

        /// <summary>
        /// When true, the open handler builds Parameters view models. The path constructors default
        /// it to true, while the parameterless one leaves it false.
        /// </summary>
        public bool ForView { get; set; }

        public ParFile()
        {
        }

        public ParFile(string path)
        {
            Path = path;
            ForView = true;
        }

        public ParFile(string path, Dictionary<string, ParameterHook> PostParFileOpenHooks) : this(path)
        {
            this.PostParFileOpenHooks = PostParFileOpenHooks;
        }

        public ParFile(string path, bool ForView) : this(path)
        {
            this.ForView = ForView;
        }

        public ParFile(string path, Dictionary<string, ParameterHook> PostParFileOpenHooks, bool ForView) : this(path, PostParFileOpenHooks)
        {
            this.ForView = ForView;
        }


        /// <summary>
        /// Starts an asynchronous open and returns at once; the results arrive in
        /// OpenWorker_RunWorkerCompleted. Does nothing when Path is null. The extension test is
        /// case-insensitive, so "X.PAR" also uses the legacy worker, and every other extension uses
        /// OpenWorker.
        /// </summary>
        public void Open()
        {
            if (Path == null)
            {
                return;
            }

            BackgroundWorker openWorker = null;

            if (System.IO.Path.GetExtension(Path).ToLower() == ".par")
            {
                openWorker = new OpenLegacyWorker(Path);
                openWorker.RunWorkerCompleted += OpenWorker_RunWorkerCompleted;
            }
            else
            {
                openWorker = new OpenWorker(Path);
                openWorker.RunWorkerCompleted += OpenWorker_RunWorkerCompleted;
            }

            openWorker?.RunWorkerAsync();
        }

        /// <summary>
        /// Builds editor view models from the parsed items and, as a side effect, replaces
        /// LogicFuncs. Drive must already be set, because every item is built with Drive.Version.
        /// The first pass gathers all logic function items so that logic configuration items in the
        /// second pass can point at the full list.
        /// </summary>
        public List<ParItem> ToViewModels(ParxFile parx)
        {
            var viewItems = new List<ParItem>();
            var defaultUnit = ParLib.ParUtilities.FindUnitSelect(parx);
            LogicFuncItem defaultLogicFunction = null;
            LogicFuncs = new ObservableCollection<LogicFuncItem>();
            foreach (var par in parx.Items)
            {
                var t = par as LogicFuncParItem;
                if (par is LogicFuncParItem)
                {
                    var item = new LogicFuncItem(Drive.Version, t);
                    LogicFuncs.Add(item);
                    // Marks the fallback selection for logic configuration items. If several items
                    // share this name the last one wins, and if none has it the fallback is null.
                    if (item.Name == "NO FUNCTION")
                    {
                        defaultLogicFunction = item;
                    }
                }
            }
            foreach (var par in parx.Items)
            {
                // On Hpv900S2 drives, each item whose name is not already an alias is registered
                // through AddAlias before its view model is built.
                if (!ParLib.ParUtilities.IsAlias(par.Name))
                {
                    if (Drive is Hpv900S2)
                    {
                        ParLib.ParUtilities.AddAlias(par);
                    }
                }
                ParItem item;
                if (par is NumericParItem)
                {
                    // The M1000 type tests sit inside the base type tests, so an M1000 item gets
                    // the M1000 constructor overload while other items get the base one.
                    if (par is M1000NumericParItem)
                    {
                        item = new NumericItem(Drive.Version, (M1000NumericParItem)par, defaultUnit, true);
                    }
                    else
                    {
                        item = new NumericItem(Drive.Version, (NumericParItem)par, defaultUnit, true);
                    }
                }
                else if (par is ListParItem)
                {
                    if (par is M1000ListParItem)
                    {
                        item = new ListItem(Drive.Version, (M1000ListParItem)par, true);
                    }
                    else
                    {
                        item = new ListItem(Drive.Version, (ListParItem)par, true);
                    }
                }
                else if (par is LogicParItem)
                {
                    item = new LogicItem(Drive.Version, (LogicParItem)par);
                }
                else if (par is LogicConfParItem)
                {
                    item = new LogicConfItem(Drive.Version, (LogicConfParItem)par);
                    var typecastedLogicConfItem = item as LogicConfItem;
                    // Every logic configuration item shares the same LogicFuncs collection. Its
                    // selection is the first function whose Value equals the item's Value, or else
                    // the NO FUNCTION item.
                    typecastedLogicConfItem.Items = LogicFuncs;
                    foreach (var logicFunc in LogicFuncs)
                    {
                        if (typecastedLogicConfItem.Value == logicFunc.Value)
                        {
                            typecastedLogicConfItem.SelectedItem = logicFunc;
                            break;
                        }
                    }
                    if (typecastedLogicConfItem.SelectedItem == null)
                    {
                        typecastedLogicConfItem.SelectedItem = defaultLogicFunction;
                    }
                }
                else
                {
                    // Items of any other type get no view model and are left out of the result.
                    continue;
                }
                // Ixbeza drives show their standard name; all other drives reuse the plain name.
                item.StandardName = Drive.IsIxbeza ? par.StandardName : par.Name;

                viewItems.Add(item);
            }

            return viewItems;
        }

        /// <summary>
        /// Checks if a the version of a par file is newer than the current exe version.
        /// </summary>
        /// <param name="parversion">Par file version.</param>
        /// <param name="error">Whether the value in the par file is erroneous.</param>
        /// <param name="ZalroRelVersion">Gets set to the current exe version.</param>
        /// <returns></returns>
        private bool CheckParFileVersion(string parversion, out bool error, out string ZalroRelVersion)
        {
            error = false;
            ZalroRelVersion = "";
            // A file with no version is treated as not newer, with error false and ZalroRelVersion
            // left empty.
            if (parversion == null) return false;
            var exeVersion = Assembly.GetExecutingAssembly().GetName().Version;
            ZalroRelVersion = exeVersion.ToString();
            try
            {
                var _parversion = new Version(parversion);
                return _parversion.CompareTo(exeVersion) > 0;
            }
            catch (Exception e)
            {
                // Only parse failures prompt the user. Yes carries on as if the version were not
                // newer, and No sets error so the caller abandons the open. Any other exception
                // type is rethrown.
                if (e is ArgumentException || e is ArgumentOutOfRangeException || e is FormatException)
                {
                    var r = MessageBox.Show("An error occoured when parsing the parx file. Do you wish to continue?",
                        "Corrupt Par File", MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.No);

                    if (r == MessageBoxResult.Yes)
                    {
                        return false;
                    }

                    error = true;
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Runs when an open worker finishes and completes the open started by Open. Both worker
        /// kinds stop early through OpenWorkerFailed when they produce no ParxFile.
        /// </summary>
        private void OpenWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (sender is OpenWorker)
            {
                var openWorker = sender as OpenWorker;
                if (openWorker.ParxFile == null)
                {
                    OpenWorkerFailed?.Invoke();
                    return;
                }

                Parx = openWorker.ParxFile;
                // The check returns true for a newer file, and error is true when the user refused
                // a corrupt version. A newer file needs the user's consent before loading goes on.
                // Returning early leaves IsOpen false and Opened unraised.
                if (CheckParFileVersion(Parx._ZalroRelVersion, out bool error, out string exeversion) || error)
                {
                    if (error)
                    {
                        return;
                    }
                    var r = MessageBox.Show("The par file you loaded is from a newer version of ZalroRel (" + Parx._ZalroRelVersion + ") than you are running (" + exeversion + "). It is advised that you update ZalroRel before using this ParFile. Do you want to continue?",
                               "New Par File", MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.No);
                    if (r != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                Items = openWorker.ParxFile.Items;
                Drive = openWorker.ParxFile.Drive;
                OriginalZalroRelVersion = openWorker.ParxFile._OriginalZalroRelVersion;
                DBVersionNumber = openWorker.ParxFile._DatabaseVersion;
                DBVersionHash = openWorker.ParxFile._DatabaseHash;
                ZalroRelVersion = openWorker.ParxFile._ZalroRelVersion;
                TimeCreated = openWorker.ParxFile._Created;

                // Parameters is rebuilt only for view opens; otherwise it keeps any earlier value,
                // which is null on a fresh instance.
                if (ForView)
                {
                    Parameters = new ObservableCollection<ParItem>(ToViewModels(Parx));
                }
            }
            else if (sender is OpenLegacyWorker)
            {
                // Legacy files skip the version check and leave the version and creation
                // properties unassigned.
                var openWorker = sender as OpenLegacyWorker;
                if (openWorker.ParxFile == null)
                {
                    OpenWorkerFailed?.Invoke();
                    return;
                }

                Parx = openWorker.ParxFile;
                Items = openWorker.ParxFile.Items;
                Drive = openWorker.ParxFile.Drive;
                if (ForView)
                {
                    Parameters = new ObservableCollection<ParItem>(ToViewModels(Parx));
                }
            }
            else
            {
                // Listeners are told of the failure before the exception propagates out of the
                // completion handler.
                OpenWorkerFailed?.Invoke();
                throw new InvalidOperationException("File opened by unsupported worker");
            }
            // Runs for both worker kinds, after Items is set.
            LogicFuncItems = ParUtilities.CollectLogicFuncParItems(Items);
            if (Parameters != null)
            {
                foreach (var item in Parameters)
                {
                    // Subscribing here links item edits to the file's IsModified flag.
                    item.PropertyChanged += item_PropertyChanged;

                    // Items in menu 3 are shown but cannot be edited.
                    if (item.Menu == 3)
                    {
                        item.IsEnabled = false;
                    }

                    // Look for post par file open hooks and execute if they exist
                    var aliases = ParUtilities.GetAliases(item.Name);
                    bool DidFind = false;
                    string alias = null;
                    if (PostParFileOpenHooks != null)
                    {
                        // The first alias of the item's name that has a hook wins. At most one
                        // hook runs per item, and it receives the drive version and the view
                        // model.
                        foreach (var a in aliases)
                        {
                            if (PostParFileOpenHooks.ContainsKey(a))
                            {
                                DidFind = true;
                                alias = a;
                                break;
                            }
                        }

                        if (DidFind)
                        {
                            PostParFileOpenHooks[alias].Execute(Drive.Version, item);
                        }
                    }
                }
            }

            // IsOpen is set before Opened, so handlers see the file as open.
            IsOpen = true;
            Opened?.Invoke(this);
        }

        /// <summary>
        /// Any IsModified change on an item, including one back to false, sets the file flag to
        /// true.
        /// </summary>
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModified")
            {
                IsModified = true;
            }
        }

        /// <summary>
        /// Close keeps the loaded items and metadata; it only changes IsOpen and raises the events.
        /// </summary>
        public void Close()
        {
            var eventArgs = new ParFileEventArgs(this);
            Closing?.Invoke(eventArgs);

            if (eventArgs.Cancel)
            {
                return;
            }
            IsOpen = false;
            Closed?.Invoke(Path);
        }

        /// <summary>
        /// Saves asynchronously. The save worker gets the drive, the item list, the path, the
        /// running assembly version as the new version, and the metadata read at open time.
        /// </summary>
        public void Save()
        {
            var eventArgs = new ParFileEventArgs(this);

            Saving?.Invoke(eventArgs);

            if (eventArgs.Cancel)
            {
                return;
            }
            var exeVersion = Assembly.GetExecutingAssembly().GetName().Version;
            var version = $"{exeVersion}";

            var saver = new SaveWorker(Drive, Items, Path, version, OriginalZalroRelVersion, TimeCreated,
                DBVersionHash, DBVersionNumber);
            saver.RunWorkerCompleted += saver_RunWorkerCompleted;

            saver.RunWorkerAsync();

            // The modified flags are cleared as soon as the save starts, before it finishes. A
            // failed save is reported only through the Error on Saved. Parameters is null when the
            // file was opened with ForView off, and there are then no item flags to clear.
            if (Parameters != null)
            {
                foreach (var item in Parameters)
                {
                    item.IsModified = false;
                    item.HandleSave();
                }
            }
            // The file flag is cleared after the item loop, because an item's IsModified
            // notification during the loop would set it back to true through item_PropertyChanged.
            IsModified = false;
        }

        /// <summary>
        /// Wraps the worker's Error, which is null on success, so Saved handlers can tell whether
        /// the write failed.
        /// </summary>
        private void saver_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var saved = new ParFileEventArgs(this, e.Error);

            Saved?.Invoke(saved);
        }
    }
}
