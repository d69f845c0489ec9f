/*
 * Compares two parameter files on a BackgroundWorker thread and reports each per-item result
 * through progress events. The constructor picks one of two DoWork routines from the left file's
 * drive. The standard routine first runs fixed checks that set the compatibility flags, then logic
 * checks, then a pass over every left item. The Ixbeza routine does its own fixed checks and an
 * item pass. Both routines can run a second, reversed pass into the right CompareInfo. Steps and
 * CurrentStep are shared by every pass and turn each finished item into a percentage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using ParLib.Compare.IxbezaResults;

namespace ParLib.Workers
{
    using Compare.Results;
    using Drives;
    using Items;

    public class CompareWorker : BackgroundWorker
    {
        /// <summary>
        /// Fixed progress units added to the left item count when the standard routine sizes Steps.
        /// </summary>
        public const int STATIC_STEPS = 5;
        /// <summary>
        /// Fixed progress units added to the left item count when the Ixbeza routine sizes Steps.
        /// </summary>
        private const int IXBEZA_STEPS = 7;
        /// <summary>
        /// Passed to ListResult only for the item named "Firmware Version"; every other list item
        /// is compared with false.
        /// </summary>
        public bool CompareFirmwareWithPositionString;

        public ParxFile LeftFile { get; set; }
        public ParxFile RightFile { get; set; }

        /// <summary>
        /// Set at the start of each run from the file's unit selection, and used by NumericResult
        /// and the range counters.
        /// </summary>
        public UnitSelection LeftUnits { get; private set; }
        public UnitSelection RightUnits { get; private set; }
        /// <summary>
        /// Both CompareInfo objects are replaced with new instances at the start of each run, so
        /// values set before RunWorkerAsync are not kept.
        /// </summary>
        public CompareInfo LeftCompareInfo { get; set; }
        public CompareInfo RightCompareInfo { get; set; }

        public bool AreDriveTypesCompatible { get; protected set; }
        public bool AreVersionsCompatible { get; protected set; }
        public bool AreUnitsCompatible { get; protected set; }
        public bool IsPasswordLockoutEnabled { get; protected set; }
        public bool AreDriveModesCompatible { get; protected set; }

        /// <summary>
        /// True when both files have a "Serial Mode" item and their raw values differ;
        /// AreSerialModesCompatible gives a finer answer for the same pair.
        /// </summary>
        public bool AreSerialDiffs { get; protected set; }

        public bool AreDifferences { get; protected set; }
        /// <summary>
        /// When true, each item pass runs a second time with the files swapped and writes its
        /// counts into RightCompareInfo.
        /// </summary>
        public bool AllowReverseCompare { get; set; }

        /// <summary>
        /// Steps starts at a fixed base and grows as each pass adds its own item count. Every
        /// progress report is CurrentStep divided by Steps.
        /// </summary>
        public int Steps { get; protected set; }
        public int CurrentStep { get; protected set; }

        /// <summary>
        /// Filled by DriveTypeUnitAndPasswordChecks and read by AreSerialModesCompatible, so that
        /// method only gives a useful answer after a standard run. Either field is null when its
        /// file has no "Serial Mode" item.
        /// </summary>
        private ListParItem serialRight, serialLeft;

        /// <summary>
        /// Both flags must be on because the passes call ReportProgress and read
        /// CancellationPending; the public constructor chains here for that reason.
        /// </summary>
        private CompareWorker()
            : base()
        {
            this.WorkerReportsProgress = true;
            this.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// The files are kept as given and read only when the worker runs. LeftFile.Drive must be
        /// non-null here, because the routine is picked from it at construction.
        /// </summary>
        public CompareWorker(ParxFile left, ParxFile right, bool CompareFirmwareWithPositionString = false)
            : this()
        {
            this.LeftFile = left;
            this.RightFile = right;
            this.CompareFirmwareWithPositionString = CompareFirmwareWithPositionString;

            // The compare routine is chosen from the left drive only, so a Ixbeza file on the
            // right goes through the standard path.
            if (this.LeftFile.Drive.IsIxbeza)
            {
                this.DoWork += new DoWorkEventHandler(CompareIxbeza_DoWork);
            }
            else
            {
                this.DoWork += new DoWorkEventHandler(Compare_DoWork);
            }
        }

		#region Compare methods

		/// <summary>
		/// Chooses the result type from the runtime types of both items; a pair only gets a typed
		/// result when both sides are the same item kind. Any mixed pair, such as numeric against
		/// list, falls through to IncompatibleTypesResult. The first matching test wins, so the
		/// order of the type tests matters if one item type derives from another.
		/// </summary>
		private DiffResult Diff(ParItem leftItem, ParItem rightItem)
		{
			DiffResult result = null;

			if (leftItem is NumericParItem && rightItem is NumericParItem)
			{
				result = new NumericResult((NumericParItem)leftItem, (NumericParItem)rightItem, LeftUnits, RightUnits);
			}
			else if (leftItem is ListParItem && rightItem is ListParItem)
			{
				// The name is trimmed, so a padded "Firmware Version " also gets the
				// position-string flag.
				if (leftItem.Name.Trim() == "Firmware Version")
				{
					result = new ListResult((ListParItem)leftItem, (ListParItem)rightItem, CompareFirmwareWithPositionString);
				}
				else
				{
					result = new ListResult((ListParItem)leftItem, (ListParItem)rightItem, false);
				}
			}
			else if (leftItem is LogicParItem && rightItem is LogicParItem)
			{
				result = new LogicResult((LogicParItem)leftItem, (LogicParItem)rightItem);
			}
			else if (leftItem is LogicConfParItem && rightItem is LogicConfParItem)
			{
				result = new LogicConfResult((LogicConfParItem)leftItem, (LogicConfParItem)rightItem);
			}
			else if (leftItem is LogicFuncParItem && rightItem is LogicFuncParItem)
			{
				result = new LogicFuncResult((LogicFuncParItem)leftItem, (LogicFuncParItem)rightItem);
			}
			else
			{
				result = new IncompatibleTypesResult(leftItem, rightItem);
			}

			return result;
		}

		#endregion

		#region Checks

		/// <summary>
		/// Clears every compatibility flag so each check only has to set true on success.
		/// AreDifferences is not cleared here.
		/// </summary>
		private void ResetBooleanTestProperties()
		{
			this.AreDriveModesCompatible = false;
			this.AreDriveTypesCompatible = false;
			this.AreSerialDiffs = false;
			this.AreVersionsCompatible = false;
			this.IsPasswordLockoutEnabled = false;
			this.AreUnitsCompatible = false;
		}

        /// <summary>
        /// Compares the selected position names of the two serial mode items rather than their raw
        /// values. It treats a "none" selection on one side and a "mode 1" selection on the other
        /// as compatible. Example: left selects "Mode 1" and right selects "None"; both lower to
        /// text containing the keywords, so the result is true even though AreSerialDiffs is set.
        /// </summary>
        public bool AreSerialModesCompatible()
        {
            // Catches the pair of missing items before the null test below, so two files without
            // "Serial Mode" count as compatible.
            if (serialLeft == serialRight)
            {
                return true;
            }
            else if ((serialLeft == null) || (serialRight == null))
            {
                return false;
            }
            else
            {
                // A side whose current value matches no position keeps the empty name, so two
                // unmatched sides compare equal at the end.
                string lftSel="", rgtSel="";

                foreach(ListParItem.Position P in serialLeft.Positions)
                {
                    if ( P.Value == serialLeft.Value )
                    {
                        lftSel = P.Name;
                        break;
                    }
                }

                foreach(ListParItem.Position P in serialRight.Positions)
                {
                    if ( P.Value == serialRight.Value )
                    {
                        rgtSel = P.Name;
                        break;
                    }
                }

                // The keyword tests use Contains on lowered names, so any position name holding
                // "none" or "mode 1" anywhere qualifies.
                if (rgtSel.ToLower().Contains("none") && 
                        lftSel.ToLower().Contains("mode 1"))
                {
                    return true;
                }
                else
                if (rgtSel.ToLower().Contains("mode 1") && 
                        lftSel.ToLower().Contains("none"))
                {
                    return true;
                }
                else
                {
                    return lftSel == rgtSel;
                }
            }
        }

        #endregion

        #region Compares

        /// <summary>
        /// Runs the fixed checks first, because they set LeftUnits, RightUnits and fresh
        /// CompareInfo objects that the later passes read. Example: a left file with 10 items
        /// starts Steps at 15. The first CheckParameters pass raises it to 25.
        /// </summary>
        private void Compare_DoWork(object sender, DoWorkEventArgs e)
        {
            // With a missing file or drive the run ends with no progress and no flags changed.
            if (this.LeftFile == null || this.RightFile == null || this.LeftFile.Drive == null || this.RightFile.Drive == null)
            {
                return;
            }

            this.Steps = this.LeftFile.Items.Count + STATIC_STEPS;
            this.CurrentStep = 0;

            DriveTypeUnitAndPasswordChecks();
            DriveVersionChecks();

            ControlModeChecks();

            LogicParameterChecks(e);

            this.CheckParameters(this.LeftFile, this.RightFile, this.LeftUnits, this.LeftCompareInfo, e);
            if (this.AllowReverseCompare)
            {
                this.CheckParameters(this.RightFile, this.LeftFile, this.RightUnits, this.RightCompareInfo, e);
            }
        }

        /// <summary>
        /// Picks how logic settings are compared from which side is an Hpv900S2. When neither side
        /// is one, logic items are compared directly, once or in both directions. When exactly one
        /// side is, the cross-type input comparison runs and counts into RightCompareInfo. When
        /// both are, no logic comparison runs here.
        /// </summary>
        private void LogicParameterChecks(DoWorkEventArgs e)
        {
            if (!(this.LeftFile.Drive is Hpv900S2) && !(this.RightFile.Drive is Hpv900S2))
            {
                this.CheckLogicParameters(this.LeftFile, this.RightFile, this.LeftCompareInfo, e);
                if (this.AllowReverseCompare)
                {
                    CheckLogicParameters(this.RightFile, this.LeftFile, this.RightCompareInfo, e);
                }
            }
            else
            {
                if (!(this.LeftFile.Drive is Hpv900S2) && (this.RightFile.Drive is Hpv900S2))
                {
                    CheckLogicInputsDiffDriveTypes(this.LeftFile, this.RightFile, this.RightCompareInfo, e);
                }
                else if ((this.LeftFile.Drive is Hpv900S2) && !(this.RightFile.Drive is Hpv900S2))
                {
                    CheckLogicInputsDiffDriveTypes(this.LeftFile, this.RightFile, this.RightCompareInfo, e);
                }
            }
        }

        /// <summary>
        /// Only pairs from the same drive family can set AreDriveModesCompatible; a mixed pair
        /// keeps the false from the reset. Quattro and the two Hpv900 families compare a
        /// ControlMode property, while Hpv900S2 compares the "Drive Mode" list values. Exactly one
        /// progress step is reported whatever the outcome.
        /// </summary>
        private void ControlModeChecks()
        {
            if (this.LeftFile.Drive is Quattro && this.RightFile.Drive is Quattro)
            {
                Quattro left = this.LeftFile.Drive as Quattro;
                Quattro right = this.RightFile.Drive as Quattro;

                if (left.ControlMode == right.ControlMode)
                {
                    this.AreDriveModesCompatible = true;
                }
            }
            else if (this.LeftFile.Drive is Hpv900S2 && this.RightFile.Drive is Hpv900S2)
            {
                ListParItem left = (ListParItem)ParUtilities.Find("Drive Mode", this.LeftFile);
                ListParItem right = (ListParItem)ParUtilities.Find("Drive Mode", this.RightFile);

                // A file without "Drive Mode" leaves the flag false instead of failing.
                if (left != null && right != null && left.Value == right.Value)
                {
                    this.AreDriveModesCompatible = true;
                }
            }
            else if (this.LeftFile.Drive is Hpv900S1 && this.RightFile.Drive is Hpv900S1)
            {
                Hpv900S1 left = this.LeftFile.Drive as Hpv900S1;
                Hpv900S1 right = this.RightFile.Drive as Hpv900S1;

                if (left.ControlMode == right.ControlMode)
                {
                    this.AreDriveModesCompatible = true;
                }
            }
            else if (this.LeftFile.Drive is Hpv600 && this.RightFile.Drive is Hpv600)
            {
                Hpv600 left = this.LeftFile.Drive as Hpv600;
                Hpv600 right = this.RightFile.Drive as Hpv600;

                if (left.ControlMode == right.ControlMode)
                {
                    this.AreDriveModesCompatible = true;
                }
            }
            IncrementProgress();
        }

        /// <summary>
        /// Hpv900S2 pairs compare ReleaseVersion, and Quattro pairs compare ControlMode. Any other
        /// pair counts as compatible when both drives have exactly the same runtime type. No
        /// progress step is reported here.
        /// </summary>
        private void DriveVersionChecks()
        {
            if (this.LeftFile.Drive is Hpv900S2 && this.RightFile.Drive is Hpv900S2)
            {
                Hpv900S2 left = this.LeftFile.Drive as Hpv900S2;
                Hpv900S2 right = this.RightFile.Drive as Hpv900S2;

                if (left.ReleaseVersion == right.ReleaseVersion)
                {
                    this.AreVersionsCompatible = true;
                }
            }
            else if (this.LeftFile.Drive is Quattro && this.RightFile.Drive is Quattro)
            {
                Quattro left = this.LeftFile.Drive as Quattro;
                Quattro right = this.RightFile.Drive as Quattro;

                if (left.ControlMode == right.ControlMode)
                {
                    this.AreVersionsCompatible = true;
                }
            }
            else if (this.LeftFile.Drive.GetType() == this.RightFile.Drive.GetType())
            {
                this.AreVersionsCompatible = true;
            }
        }

		/// <summary>
		/// Checks the units, drive types and lockout state for the two par files
		/// </summary>
		private void DriveTypeUnitAndPasswordChecks()
		{
			// Metric is the fallback when a file has no unit selection, so two files without one
			// count as compatible units.
			this.LeftUnits = ParUtilities.FindUnitSelect(this.LeftFile, UnitSelection.Metric);
			this.RightUnits = ParUtilities.FindUnitSelect(this.RightFile, UnitSelection.Metric);
			this.LeftCompareInfo = new CompareInfo();
			this.RightCompareInfo = new CompareInfo();
			this.ResetBooleanTestProperties();

			// Drive types are matched by the drive's Name text, not its runtime type.
			if (this.LeftFile.Drive.Name.Equals(this.RightFile.Drive.Name))
			{
				this.AreDriveTypesCompatible = true;
			}
			this.IncrementProgress();

			if (this.LeftUnits == this.RightUnits)
			{
				this.AreUnitsCompatible = true;
			}
			this.IncrementProgress();

			// Only the right file is read. Lockout counts as enabled for any value other than 1,
			// and a missing item means not enabled.
			ListParItem lockout = (ListParItem)ParUtilities.Find("Password Lockout", this.RightFile);
			if (lockout != null && lockout.Value != 1)
			{
				this.IsPasswordLockoutEnabled = true;
			}
			this.IncrementProgress();

            // Kept in fields so AreSerialModesCompatible can reuse them after the run.
            serialRight = (ListParItem)ParUtilities.Find("Serial Mode", this.RightFile);
            serialLeft  = (ListParItem)ParUtilities.Find("Serial Mode", this.LeftFile);
            if ( (serialRight != null) && (serialLeft != null) )
            {
                if ( serialRight.Value != serialLeft.Value )
                {
                    this.AreSerialDiffs = true;
                }
            }
		}

		/// <summary>
		/// Checks the parameters in the two par files for differences
		/// </summary>
		protected void CheckParameters(ParxFile leftFile, ParxFile rightFile, UnitSelection leftUnits, CompareInfo compareInfo, DoWorkEventArgs e)
		{
			// Walks every item of the first file and looks it up in the second, producing one
			// result per reported item. Logic configuration and function items are left to the
			// logic checks, except that a missing function is counted. It raises Steps by the item
			// count before the loop so percentages stay at or below the total.
			if (leftFile == null || rightFile == null || e == null) return;

			Steps += leftFile.Items.Count;
			foreach (var item in leftFile.Items)
			{
             	// Cancellation is checked once per item. The pass stops with e.Cancel set, and
             	// items already reported stay reported.
             	if (this.CancellationPending)
				{
					e.Cancel = true;
					return;
				}

				if (item != null)
				{
					DiffResult result;

                    ParItem search = null;
                    // For an aliased name each alias is tried in turn. The first one found in the
                    // other file is kept, and later aliases are not used once search is set.
                    if (ParUtilities.IsAlias(item.Name))
                    {
                        var aliases = ParUtilities.GetAliases(item.Name);
                        foreach (string s in aliases)
                        {
                            if (search == null)
                            {
                                search = ParUtilities.Find(s, rightFile);
                            }
                        }
                    }
                    else
                    {
                        search = ParUtilities.Find(item.Name, rightFile);
                    }

					if (item is LogicConfParItem || item is LogicFuncParItem)
					{
                        if ((item is LogicFuncParItem) && (search == null) )
                        {
                            compareInfo.CountLogicFuncsMissing++;
                        }
					}
					else if ((leftFile.Drive is Hpv900S2) &&
                        ((rightFile.Drive is Quattro) || (rightFile.Drive is Hpv900S1)) &&
                        item.Name.Contains("Log") && item.Name.Contains("In"))
                    {
					    //Do not report these inputs since they are separated differently in the 900S2 vs 900S1
					}
					else
					{
						if (search == null)
						{
							result = new DoesNotExistResult(item, search);
							compareInfo.CountDoesNotExistInRemote++;
						}
						else
						{
							result = this.Diff(item, search);
							// An item found at a different location still gets a normal diff and
							// only adds to the out-of-order count.
							if (!item.EqualsLocation(search))
							{
								compareInfo.CountOutOfOrder++;
							}
							if (result.HasDifferences)
							{
								this.AreDifferences = true;
							}

							if (result is NumericResult)
							{
								NumericParItem leftNumeric = (NumericParItem)item;
								NumericParItem rightNumeric = (NumericParItem)search;

								// Range counts use the other file's bounds in the first file's
								// units. Example: English units, value 120, right EnglishMax 100
								// gives one CountExceedMaximum; values equal to a bound are not
								// counted.
								if (result.HasDifferences)
								{
									if (leftUnits == UnitSelection.English)
									{
										if (leftNumeric.Value < rightNumeric.EnglishMin) compareInfo.CountExceedMinimum++;
										if (leftNumeric.Value > rightNumeric.EnglishMax) compareInfo.CountExceedMaximum++;
									}
									else
									{
										if (leftNumeric.Value < rightNumeric.MetricMin) compareInfo.CountExceedMinimum++;
										if (leftNumeric.Value > rightNumeric.MetricMax) compareInfo.CountExceedMaximum++;
									}
								}
							}
							else
							{
								ListResult listResult = result as ListResult;
								if (listResult != null)
								{
									// A list pair counts as missing when its values differ or its
									// position lists differ, even if the values match.
									if (listResult.HasDifferences || listResult.ArePositionsDifferent)
									{
										compareInfo.CountListMissing++;
									}
								}
							}
						}

						// Both branches above assign result. Skipped items never report progress.
						IncrementProgress(result);
					}
				}
			}
		}

		/// <summary>
		/// Checks that the logic parameters between the two par files are compatible
		/// </summary>
		protected void CheckLogicParameters(ParxFile leftFile, ParxFile rightFile, CompareInfo compareInfo, DoWorkEventArgs e)
		{
			// Maps each configuration item's value to the function item with the same value on
			// each side, so the result shows which function each side selects. A value that
			// matches no function falls back to the side's "NO FUNCTION" item, so both files must
			// contain one.
			if (leftFile == null || rightFile == null || e == null) return; // nothing to compare

			List<ParItem> leftLogicFunc = leftFile.Items.Where(u => u is LogicFuncParItem).ToList();
			List<ParItem> leftLogicConf = leftFile.Items.Where(u => u is LogicConfParItem).ToList();
			List<ParItem> rightLogicFunc = rightFile.Items.Where(u => u is LogicFuncParItem).ToList();

			//This is the NO_FUNCTION result that will be compared to
			ParItem leftNullLogic = leftLogicFunc.Where(u => u.Name.Contains("NO FUNCTION")).ToList()[0];
			ParItem rightNullLogic = rightLogicFunc.Where(u => u.Name.Contains("NO FUNCTION")).ToList()[0];

			// One progress step per left configuration item, including those missing on the right.
			Steps += leftLogicConf.Count;
			foreach (LogicConfParItem leftLogicItem in leftLogicConf)
			{
				if (this.CancellationPending)
				{
					e.Cancel = true;
					return;
				}

				// Matched by exact name only; aliases are not consulted here.
				ParItem rigtLogicItem = ParUtilities.Find(leftLogicItem.Name, rightFile);

				DiffResult result;
				if (rigtLogicItem == null)
				{
					result = new DoesNotExistResult(leftLogicItem, rigtLogicItem);
					compareInfo.CountDoesNotExistInRemote++;
				}
				else
				{
					LogicFuncParItem leftLogicFunc_ = (LogicFuncParItem)leftNullLogic;
					LogicFuncParItem rightLogicFunc_ = (LogicFuncParItem)rightNullLogic;
					// The first function whose value matches wins; later functions with the same
					// value are ignored.
					foreach (LogicFuncParItem f in leftLogicFunc)
					{
						if (f.Value == leftLogicItem.Value)
						{
							leftLogicFunc_ = f;
							break;
						}
					}
					foreach (LogicFuncParItem f in rightLogicFunc)
					{
						if (f.Value == rigtLogicItem.Value)
						{
							rightLogicFunc_ = f;
							break;
						}
					}

					result = new LogicConfResult(leftLogicItem, (LogicConfParItem)rigtLogicItem) {
                        RightSelectedItem = rightLogicFunc_,
                        LeftSelectedItem = leftLogicFunc_
                    };
					if (result.HasDifferences)
					{
						this.AreDifferences = true;
					}
				}

				IncrementProgress(result);
			}
		}
        /// <summary>
        /// Pairs logic configuration items from the Quattro or Hpv900S1 side with list inputs from
        /// the other side by input number. The Quattro or Hpv900S1 item is always passed first to
        /// the result, whichever file it came from, so results read the same in both directions.
        /// </summary>
        protected void CheckLogicInputsDiffDriveTypes(ParxFile leftFile, ParxFile rightFile, CompareInfo compareInfo, DoWorkEventArgs e)
        {
            if (leftFile == null || rightFile == null || e == null) return; // nothing to compare

            List<ParItem> leftLogicFunc = null;
            List<ParItem> leftLogicConf = null;
            List<ParItem> logicInputs = null;

            ParItem leftNullLogic = null;

            // Whichever side is the Quattro or 900S1 drive supplies the logic function and config
            // lists. The other side supplies list items whose names contain "Log" and "In". If
            // neither side is one of those drives, there are no logic inputs to compare.
            if (leftFile.Drive is Quattro || leftFile.Drive is Hpv900S1)
            {
                leftLogicFunc = leftFile.Items.Where(u => u is LogicFuncParItem).ToList();
                leftLogicConf = leftFile.Items.Where(u => u is LogicConfParItem).ToList();
                logicInputs = rightFile.Items.Where(u => u is ListParItem && u.Name.Contains("Log") && u.Name.Contains("In")).ToList();

                //NOW WE DO NOT HAVE LogicConf on 900s2

                //This is the NO_FUNCTION result that will be compared to
                leftNullLogic = leftLogicFunc.Where(u => u.Name.Contains("NO FUNCTION")).ToList()[0];

                // Only the older drive's configuration count is added, because the loop below
                // walks that side's list.
                Steps += leftLogicConf.Count;
            }
            else if (rightFile.Drive is Quattro || rightFile.Drive is Hpv900S1)
            {
                leftLogicFunc = rightFile.Items.Where(u => u is LogicFuncParItem).ToList();
                leftLogicConf = rightFile.Items.Where(u => u is LogicConfParItem).ToList();
                logicInputs = leftFile.Items.Where(u => u is ListParItem && u.Name.Contains("Log") && u.Name.Contains("In")).ToList();

                //NOW WE DO NOT HAVE LogicConf on 900s2

                //This is the NO_FUNCTION result that will be compared to
                leftNullLogic = leftLogicFunc.Where(u => u.Name.Contains("NO FUNCTION")).ToList()[0];

                Steps += leftLogicConf.Count;
            }
            else
            {
                return;
            }

            // Each configuration item is paired by the first digit in its name. Every input whose
            // name contains that digit replaces the previous match, so the last match in file
            // order is kept. Example: digit "1" matches both "Log In 1" and "Log In 10", and the
            // later one in the list wins.
            foreach (LogicConfParItem leftLogicItem in leftLogicConf)
            {
                if (this.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                LogicFuncParItem leftLogicFunc_;

                ParItem rightLogicItem = null;
                foreach (ListParItem l in logicInputs)
                {
                    string digit = leftLogicItem.Name.Substring(
                        leftLogicItem.Name.IndexOfAny("0123456789".ToCharArray()), 1);

                    if (l.Name.Contains(digit))
                    {
                        rightLogicItem = l;
                    }
                }

                leftLogicFunc_ = (LogicFuncParItem)leftNullLogic;
                foreach (LogicFuncParItem f in leftLogicFunc)
                {
                    if (f.Value == leftLogicItem.Value)
                    {
                        leftLogicFunc_ = f;
                        break;
                    }
                }

                DiffResult result;
                if (rightLogicItem == null)
                {
                    // The missing side is placed so the older drive's item stays first, matching
                    // the ordering used for Diff below.
                    if (leftFile.Drive is Quattro || leftFile.Drive is Hpv900S1)
                    {
                        result = new DoesNotExistResult(leftLogicItem, rightLogicItem);
                    }
                    else
                    {
                        result = new DoesNotExistResult(rightLogicItem, leftLogicItem);
                    }
                    compareInfo.CountDoesNotExistInRemote++;
                }
                else
                {
                    //this is a mis-matched LogicConf to a list item, so bad practice to do it this I know
                    //but time constraints 0'rule I am just rolling with it
                    if (leftFile.Drive is Quattro || leftFile.Drive is Hpv900S1)
                    {
                        result = Diff(leftLogicItem, rightLogicItem);
                    }
                    else
                    {
                        result = Diff(rightLogicItem, leftLogicItem);
                    }
                }

                if (result.HasDifferences)
                {
                    this.AreDifferences = true;
                }
                // A configuration item paired with a list input falls through Diff to
                // IncompatibleTypesResult, so the function the configuration selects is attached
                // to show what it does.
                if (result is IncompatibleTypesResult)
                {
                    ((IncompatibleTypesResult)result).SelectedItem = leftLogicFunc_;
                }

                IncrementProgress(result);
            }
        }
        #endregion

        #region Progress Reporting
        /// <summary>
        /// Report to progress. Updates CurrentStep
        /// </summary>
        protected void IncrementProgress()
        {
            this.CurrentStep++;
            this.ReportProgress((int)Math.Floor((this.CurrentStep / (double)this.Steps) * 100d));
        }
        /// <summary>
        /// Same as above, but passes the result as userState so ProgressChanged handlers receive
        /// each per-item result.
        /// </summary>
        protected void IncrementProgress(object userState)
        {
            this.CurrentStep++;
            this.ReportProgress((int)Math.Floor((this.CurrentStep / (double)this.Steps) * 100d), userState);
        }
        #endregion

        #region Ixbeza Code
        /// <summary>
        /// The Ixbeza sequence runs its four fixed checks inline, reporting one step each, and then
        /// the item pass. It uses the drive's own CompareDriveType and Version instead of the
        /// runtime type tests of the standard path. Control Method must be an M1000ListParItem in
        /// both files, or the cast fails.
        /// </summary>
        private void CompareIxbeza_DoWork(object sender, DoWorkEventArgs e)
        {
            if (this.LeftFile == null || this.RightFile == null || this.LeftFile.Drive == null || this.RightFile.Drive == null)
            {
                return;
            }

            // IXBEZA_STEPS is larger than the four fixed progress steps reported before
            // parameters, so a full run can end below 100 percent.
            this.Steps = this.LeftFile.Items.Count + IXBEZA_STEPS;

            this.CurrentStep = 0;

            // Ixbeza files fall back to NONE rather than Metric when no unit selection is found.
            this.LeftUnits = ParUtilities.FindUnitSelect(this.LeftFile, UnitSelection.NONE);
            this.RightUnits = ParUtilities.FindUnitSelect(this.RightFile, UnitSelection.NONE);
            this.LeftCompareInfo = new CompareInfo();
            this.RightCompareInfo = new CompareInfo();
            this.ResetBooleanTestProperties();

            this.AreDriveTypesCompatible = this.LeftFile.Drive.CompareDriveType(this.RightFile.Drive);
            this.IncrementProgress();

            this.AreUnitsCompatible = (this.LeftUnits == this.RightUnits);
            this.IncrementProgress();

            this.AreVersionsCompatible = this.LeftFile.Drive.Version == this.RightFile.Drive.Version;
            this.IncrementProgress();

            M1000ListParItem leftControl = (M1000ListParItem)ParUtilities.Find("Control Method", this.LeftFile);
            M1000ListParItem rightControl = (M1000ListParItem)ParUtilities.Find("Control Method", this.RightFile);
            if (leftControl != null && rightControl != null)
            {
                // When either file lacks "Control Method" the flag keeps its reset value of false.
                this.AreDriveModesCompatible = (leftControl.Value == rightControl.Value);
            }
            this.IncrementProgress();
            

            this.CheckIxbezaParameters(this.LeftFile, this.RightFile, this.LeftUnits, this.RightUnits, this.LeftCompareInfo, e);
            if (this.AllowReverseCompare)
            {
                this.CheckIxbezaParameters(this.RightFile, this.LeftFile, this.RightUnits, this.LeftUnits, this.RightCompareInfo, e);
            }
        }

        /// <summary>
        /// Unlike the standard pass, this one reports progress for every non-null item and checks
        /// ranges on both sides against each item's own metric bounds. A single numeric pair can
        /// therefore add up to two range counts. Steps grows before the loop exactly as in
        /// CheckParameters.
        /// </summary>
        protected void CheckIxbezaParameters(ParxFile leftFile, ParxFile righFile, UnitSelection leftUnits, UnitSelection rightUnits, CompareInfo compareInfo, DoWorkEventArgs e)
        {
            Steps += leftFile.Items.Count;

            foreach (ParItem item in leftFile.Items)
            {
                IxbezaDiffResult result = null;
                // Without event args there is nothing to mark cancelled, so the loop just stops
                // and the method returns normally.
                if (this.CancellationPending)
                {
                    if (e != null)
                    {
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        break;
                    }
                }


                if (item != null)
                {

                    // A null name is looked up as the empty string rather than passed through.
                    ParItem search = ParUtilities.Find(item.Name ?? "", righFile);
                    if (search == null)
                    {
                        result = new Compare.IxbezaResults.DoesNotExistResult(item, search);
                        compareInfo.CountDoesNotExistInRemote++;
                    }
                    else
                    {
                        //Determine if its a numeric
                        M1000NumericParItem leftNumeric = item as M1000NumericParItem;
                        M1000NumericParItem rightNumeric = search as M1000NumericParItem;
                        M1000ListParItem leftList = item as M1000ListParItem;
                        M1000ListParItem rightList = search as M1000ListParItem;
                        if (leftNumeric != null && rightNumeric != null)
                        {
                            result = new Compare.IxbezaResults.NumericResult(leftNumeric, rightNumeric, leftUnits, rightUnits);

                            // Range checks run whether or not the values differ, and only metric
                            // bounds are used regardless of the unit selection passed in.
                            if (leftNumeric.Value > leftNumeric.MetricMax)
                            {
                                compareInfo.CountExceedMaximum++;
                            }
                            if (leftNumeric.Value < leftNumeric.MetricMin)
                            {
                                compareInfo.CountExceedMinimum++;
                            }
                            if (rightNumeric.Value > rightNumeric.MetricMax)
                            {
                                compareInfo.CountExceedMaximum++;
                            }
                            if (rightNumeric.Value < rightNumeric.MetricMin)
                            {
                                compareInfo.CountExceedMinimum++;
                            }
                        }
                        else if (leftList != null && rightList != null)
                        {
                            result = new Compare.IxbezaResults.ListResult(leftList, rightList);
                            // The cast is valid because result was just built as an Ixbeza
                            // ListResult.
                            if (result.HasDifferences || ((Compare.IxbezaResults.ListResult)result).ArePositionsDifferent)
                            {
                                compareInfo.CountListMissing++;
                            }
                        }
                        else
                        {
                            result = new Compare.IxbezaResults.IncompatibleTypesResult(item, search);
                        }

                        if (result.HasDifferences)
                        {
                            this.AreDifferences = true;
                        }
                    }

                    // DoesNotExist and mismatched-type results are reported too, so each counted
                    // item produces one progress event carrying its result.
                    IncrementProgress(result);
                }
            }
        }

        #endregion
    }
}
