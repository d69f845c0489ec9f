/*
 * Builds a WPF FlowDocument that lays out two parameter files side by side. The document holds, in
 * order, a summary table of counts, a table with both file names, and a results table. Each Append
 * call classifies one comparison result in BuildComparison, turns it into a twelve-cell row
 * through the matching Build overload, and adds it to the shared results table while updating the
 * counters. The summary table is first written with zero counts, so SetSummaryInfo must be called
 * after the last append to write the final counts into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ParLib;
using ParLib.Compare;
using ParLib.Compare.Results;
using ParLib.Items;

using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using ZalroRel.ViewModels;

namespace ZalroRel.View
{
    /// <summary>
    /// Fluent builder: the Append methods and SetSummaryInfo return the same instance, so calls can
    /// be chained. Rows go into the document in the order the calls are made.
    /// </summary>
    public class ParDiffDocumentBuilder
    {
        public ParFile LeftParfile { get; private set; }
        public ParFile RightParfile { get; private set; }

        /// <summary>
        /// Logic-function items from each file. They are set only when the matching file was passed
        /// to the constructor, and Build(LogicConfResult) reads them to turn a selected value into
        /// a name.
        /// </summary>
        public List<LogicFuncParItem> LeftLogicFuncItems { get; private set; }
        public List<LogicFuncParItem> RightLogicFuncItems { get; private set; }

        public UnitSelection LeftUnits { get; private set; }
        public UnitSelection RightUnits { get; private set; }

        public FlowDocument Document { get; private set; }

        /// <summary>
        /// ResultCount counts every row appended through Append or AppendIfDifferent.
        /// DifferenceCount counts only results whose HasDifferences is true.
        /// </summary>
        public int ResultCount { get; private set; }
        public int DifferenceCount { get; private set; }

        /// <summary>
        /// Running row number shown in the first column of both halves. BuildComparison increments
        /// it only for result types it handles, so the visible numbers stay consecutive.
        /// </summary>
        private int LineNum;

        /// <summary>
        /// Results table shared by every append method. The constructor creates it and adds it as
        /// the document's third block.
        /// </summary>
        private Table t;

        /// <summary>
        /// With no files, both paths render as empty names and the logic-function lists stay null.
        /// </summary>
        public ParDiffDocumentBuilder () : this(null, null) { }

        public ParDiffDocumentBuilder(ParFile left, ParFile right)
        {
            LeftParfile = left;
            RightParfile = right;

            if (LeftParfile != null) LeftLogicFuncItems = ParUtilities.CollectLogicFuncParItems(LeftParfile.Items);
            if (RightParfile != null) RightLogicFuncItems = ParUtilities.CollectLogicFuncParItems(RightParfile.Items);

            // Block order matters: SetSummaryInfo finds the summary table as
            // Document.Blocks.FirstBlock, so it has to be added first.
            Document = new FlowDocument();

            // -3 Summary Information
            Document.Blocks.Add(BuildSummaryTable(ResultCount, DifferenceCount));
            // -2 Files to be Compared
            Document.Blocks.Add(BuildFilesTable(LeftParfile != null ? LeftParfile.Path : string.Empty, RightParfile != null ? RightParfile.Path : string.Empty));

            //  Comparison Results Table
            t = new Table();
            t.BorderBrush = Brushes.Black;
            t.BorderThickness = new Thickness(1, 1, 1, 1);
            t.Margin = new Thickness(0, 0, 0, 0);
            Document.Blocks.Add(t);

            LineNum = 0;
        }

        /// <summary>
        /// Overwrites the two value cells of the summary table with the current counters. Row 0
        /// holds Differences and row 1 holds Results, which is the order BuildSummaryTable adds
        /// them in. The counts are stored as text, so later appends are not reflected until this
        /// method is called again.
        /// </summary>
        public ParDiffDocumentBuilder SetSummaryInfo()
        {
            // This local shadows the results-table field. It refers to the summary table only.
            Table t = (Table)Document.Blocks.FirstBlock;
            
            ((Run)((Paragraph)t.RowGroups[0].Rows[1].Cells[1].Blocks.FirstBlock).Inlines.FirstInline).Text = ResultCount.ToString();
            ((Run)((Paragraph)t.RowGroups[0].Rows[0].Cells[1].Blocks.FirstBlock).Inlines.FirstInline).Text = DifferenceCount.ToString();
            
            return this;
        }

        public ParDiffDocumentBuilder Append(CompareParameters diff)
        {
            TableRowGroup diffGroup = new TableRowGroup();
            
            // BuildComparison returns an empty row for result types it does not handle. Such a
            // result is still counted below.
            diffGroup.Rows.Add(BuildComparison(diff, t));
            
            t.RowGroups.Add(diffGroup);

            // Every result is counted, with or without differences, so ResultCount equals the
            // number of rows added through Append.
            ResultCount++;

            if (diff.HasDifferences) DifferenceCount++;

            return this;
        }

        /// <summary>
        /// Adds a header row whose twelve cells line up with the comparison rows. Calling it
        /// between appends inserts a header at that point in the table.
        /// </summary>
        public ParDiffDocumentBuilder AppendLabels()
        {
            TableRow labelRow = new TableRow();

            TableRowGroup group = new TableRowGroup();

            //
            // Labels correspond with the cells of the TableRow built in BuildComparison()
            // added in this order: 
            // left:
            // 1. Line #
            // 2. Name
            // 3. Value
            // 4. Unit
            // 5. Min
            // 6. Max
            // right:
            // 7. Line #
            // 8. Name
            // 9. Value
            // 10. Unit
            // 11. Min
            // 12. Max
            //
            labelRow.Cells.Add(BuildCell("", false));
            labelRow.Cells.Add(BuildCell("Name", false));
            labelRow.Cells.Add(BuildCell("Value", false));
            labelRow.Cells.Add(BuildCell("Unit", false));
            labelRow.Cells.Add(BuildCell("Min", false));
            labelRow.Cells.Add(BuildCell("Max", false));

            // The seventh cell starts the right-hand half, so it gets a left border that draws the
            // vertical divider down the table.
            var cell = BuildCell("", false);
            cell.BorderThickness = new Thickness(1, 0, 0, 1);

            labelRow.Cells.Add(cell);

            labelRow.Cells.Add(BuildCell("Name", false));
            labelRow.Cells.Add(BuildCell("Value", false));
            labelRow.Cells.Add(BuildCell("Unit", false));
            labelRow.Cells.Add(BuildCell("Min", false));
            labelRow.Cells.Add(BuildCell("Max", false));

            group.Rows.Add(labelRow);

            t.RowGroups.Add(group);

            return this;
        }

        /// <summary>
        /// Results without differences are skipped completely: no row is added, and neither counter
        /// nor LineNum changes. As a result, row numbers count only the differing items.
        /// </summary>
        public ParDiffDocumentBuilder AppendIfDifferent(CompareParameters diff)
        {
            if (!diff.HasDifferences) return this;

            TableRowGroup diffGroup = new TableRowGroup();

            diffGroup.Rows.Add(BuildComparison(diff, t));

            t.RowGroups.Add(diffGroup);

            // Every row added here is a difference, so both counters go up together.
            DifferenceCount++;
            ResultCount++;

            return this;
        }

        /// <summary>
        /// Two-cell row with a bold key on the left and a plain value on the right, used for the
        /// summary entries.
        /// </summary>
        protected TableRow BuildKeyValueRow(string key, string value)
        {
            TableRow row = new TableRow();
            Run run = new Run(key);
            run.FontWeight = FontWeights.Bold;

            row.Cells.Add(new TableCell(new Paragraph(run)));
            row.Cells.Add(new TableCell(new Paragraph(new Run(value))));

            return row;
        }

        /// <summary>
        /// Shows only the file name from each path. LastIndexOf returns -1 when there is no
        /// backslash, so Substring(0) keeps the whole string. For example, "dir\\x.par" gives
        /// "x.par", and an empty path gives an empty name.
        /// </summary>
        protected Table BuildFilesTable(string left, string right)
        {
            Table t = new Table() { Columns = { new TableColumn(), new TableColumn() } };

            int n = left.LastIndexOf('\\');
            string l = left.Substring(n + 1);

            int m = right.LastIndexOf('\\');
            string r = right.Substring(m + 1);

            TableRowGroup group = new TableRowGroup();

            TableRow row = new TableRow();

            Run runText1 = new Run(l)
            {
                FontWeight = FontWeights.Bold
            };

            Run runText2 = new Run(r)
            {
                FontWeight = FontWeights.Bold
            };

            row.Cells.Add(new TableCell(new Paragraph(runText1)));
            row.Cells.Add(new TableCell(new Paragraph(runText2)));

            group.Rows.Add(row);

            t.RowGroups.Add(group);

            return t;
        }

        /// <summary>
        /// The rows are added with Differences at index 0 and Results at index 1. SetSummaryInfo
        /// depends on these indices.
        /// </summary>
        protected Table BuildSummaryTable(int results, int differences)
        {
            Table t = new Table() { Columns = { new TableColumn(), new TableColumn() } };
            TableRowGroup group = new TableRowGroup();

            group.Rows.Add(BuildKeyValueRow("Differences:", differences.ToString()));
            group.Rows.Add(BuildKeyValueRow("Results:", results.ToString()));

            t.RowGroups.Add(group);

            return t;
        }

        /// <summary>
        /// A null foreground leaves the inherited text colour in place.
        /// </summary>
        protected Run BuildText(string text, bool bold, Brush foreground)
        {
            Run run = new Run(text);

            if (bold) run.FontWeight = FontWeights.Bold;

            if (foreground != null) run.Foreground = foreground;

            return run;
        }

        /// <summary>
        /// Unit labels for both sides come from item, which BuildComparison passes as diff.Left,
        /// while min, max and value come from each side's own item. A side set to Metric uses the
        /// metric fields, and any other selection uses the English fields.
        /// </summary>
        public TableRow Build(NumericParItem item, NumericResult diff, UnitSelection leftUnit, UnitSelection rightUnit)
        {
            NumericParItem left = (NumericParItem)diff.Left;
            NumericParItem right = (NumericParItem)diff.Right;

            string lUnit = NumericParItem.ParseUnitString(leftUnit == UnitSelection.Metric ? item.MetricFormat : item.EnglishFormat);
            string rUnit = NumericParItem.ParseUnitString(rightUnit == UnitSelection.Metric ? item.MetricFormat : item.EnglishFormat);

            // The raw integer limits are taken from each side's own item in the unit system
            // selected for that side.
            int lMin = leftUnit == UnitSelection.Metric ? left.MetricMin : left.EnglishMin;
            int lMax = leftUnit == UnitSelection.Metric ? left.MetricMax : left.EnglishMax;
            int rMin = rightUnit == UnitSelection.Metric ? right.MetricMin : right.EnglishMin;
            int rMax = rightUnit == UnitSelection.Metric ? right.MetricMax : right.EnglishMax;

            // The scale is 10 raised to the number of fractional digits in the chosen format, or 1
            // when there are none. For example, two fractional digits give a scale of 100.
            int lScale = NumericParItem.GetFractionalDigits(leftUnit == UnitSelection.Metric ? left.MetricFormat : left.EnglishFormat) > 0
                    ? (int)Math.Pow(10, NumericParItem.GetFractionalDigits(leftUnit == UnitSelection.Metric ? left.MetricFormat : left.EnglishFormat))
                : 1;
            int rScale = NumericParItem.GetFractionalDigits(rightUnit == UnitSelection.Metric ? right.MetricFormat : right.EnglishFormat) > 0
                    ? (int)Math.Pow(10, NumericParItem.GetFractionalDigits(rightUnit == UnitSelection.Metric ? right.MetricFormat : right.EnglishFormat))
                : 1;

            double lValue = NumericParItem.ApplyScaleFactor(left.Value, lScale);
            double rValue = NumericParItem.ApplyScaleFactor(right.Value, rScale);

            double lMinScaled = NumericParItem.ApplyScaleFactor(lMin, lScale);
            double lMaxScaled = NumericParItem.ApplyScaleFactor(lMax, lScale);
            double rMinScaled = NumericParItem.ApplyScaleFactor(rMin, rScale);
            double rMaxScaled = NumericParItem.ApplyScaleFactor(rMax, rScale);

            // Each of the value, min and max cells is highlighted from its own difference flag.
            // The unit cell is highlighted when the two unit labels differ as strings.
            TableRow row = new TableRow()
            {
                Cells = { 
                    BuildCell(LineNum.ToString(), false),
                    BuildCell(diff.Left.Name, diff.IsNameDifferent),
                    BuildCell(lValue.ToString(), diff.IsValueDifferent),
                    BuildCell(lUnit, lUnit != rUnit),
                    BuildCell(lMinScaled.ToString(), diff.IsMinimumDifferent),
                    BuildCell(lMaxScaled.ToString(), diff.IsMaximumDifferent)
                }
            };

            // The right half repeats the same line number, and this cell carries the left border
            // that separates the two halves.
            var cell = BuildCell(LineNum.ToString(), false);
            cell.BorderThickness = new Thickness(1, 0, 0, 1);

            row.Cells.Add(cell);
            row.Cells.Add(BuildCell(diff.Right.Name, diff.IsNameDifferent));
            row.Cells.Add(BuildCell(rValue.ToString(), diff.IsValueDifferent));
            row.Cells.Add(BuildCell(rUnit, lUnit != rUnit));
            row.Cells.Add(BuildCell(rMinScaled.ToString(), diff.IsMinimumDifferent));
            row.Cells.Add(BuildCell(rMaxScaled.ToString(), diff.IsMaximumDifferent));

            return row;
        }

        /// <summary>
        /// A cell with a difference gets bold red text on a light gray background. Other cells keep
        /// the default text style. Every cell has only a bottom border, which draws the row
        /// separators.
        /// </summary>
        private TableCell BuildCell(string text, bool isDifferent)
        {
            return new TableCell(new Paragraph(BuildText(text, isDifferent, isDifferent ? Brushes.Red : null)))
                            {
                                Background = isDifferent ? Brushes.LightGray : null,
                                TextAlignment = TextAlignment.Left,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(0, 0, 0, 1)
                            };
        }

        /// <summary>
        /// A list item is displayed by the name of the position whose value equals the item's
        /// value. The unit, min and max columns do not apply and show "--".
        /// </summary>
        public TableRow Build(ListResult diff)
        {
            string lText = "(null)";
            string rText = "(null)";

            ListParItem.Position left = null;
            ListParItem.Position right = null;

            ListParItem lPar = (ListParItem)diff.Left;
            ListParItem rPar = (ListParItem)diff.Right;

            // Each value is looked up in its own item's Positions list. When several positions
            // share a value, the last one wins. When none matches, the text stays "(null)".
            foreach (var pos in lPar.Positions)
            {
                if (lPar.Value == pos.Value)
                {
                    left = pos;
                }
            }
            foreach (var pos in rPar.Positions)
            {
                if (rPar.Value == pos.Value)
                {
                    right = pos;
                }
            }

            if (left != null) 
                lText = left.Name;

            if (right != null)
                rText = right.Name;

            TableRow row = new TableRow()
            {
                Cells = {
                    BuildCell(LineNum.ToString(), false),
                    BuildCell(diff.Left.Name, diff.IsNameDifferent),
                    BuildCell(lText, diff.IsValueDifferent),
                    BuildCell("--", false),
                    BuildCell("--", false),
                    BuildCell("--", false)
                }
            };

            var cell = BuildCell(LineNum.ToString(), false);
            cell.BorderThickness = new Thickness(1, 0, 0, 1);
            row.Cells.Add(cell);
            
            row.Cells.Add(BuildCell(diff.Right.Name, diff.IsNameDifferent));
            row.Cells.Add(BuildCell(rText, diff.IsValueDifferent));
            row.Cells.Add(BuildCell("--", false));
            row.Cells.Add(BuildCell("--", false));
            row.Cells.Add(BuildCell("--", false));

            return row;
        }

        public TableRow Build(LogicConfResult diff)
        {
            // The first item whose name contains "NO FUNCTION" is the default choice for each
            // side. A later value match replaces it, and when several items match, the last one
            // wins. Both lists are needed here, so the builder must have been constructed with
            // both files.
            LogicFuncParItem left = LeftLogicFuncItems.Where(u => u.Name.Contains("NO FUNCTION")).ToList()[0];
            LogicFuncParItem right = RightLogicFuncItems.Where(u => u.Name.Contains("NO FUNCTION")).ToList()[0];

            foreach (LogicFuncParItem item in LeftLogicFuncItems)
            {
                if (diff.Left.Value == item.Value)
                {
                    left = item;
                }
            }

            foreach (LogicFuncParItem item in RightLogicFuncItems)
            {
                if (diff.Right.Value == item.Value)
                {
                    right = item;
                }
            }
            
            // The selected-function cells are highlighted from IsSelectedItemDifferent, not from a
            // value flag.
            TableRow row = new TableRow()
            {
                Cells =
                {
                    BuildCell(LineNum.ToString(), false),
                    BuildCell(diff.Left.Name, diff.IsNameDifferent),
                    BuildCell(left != null ? left.Name : "Unknown", diff.IsSelectedItemDifferent),
                    BuildCell("--", false),
                    BuildCell("--", false),
                    BuildCell("--", false)
                }
            };

            var cell = BuildCell(LineNum.ToString(), false);
            cell.BorderThickness = new Thickness(1, 0, 0, 1);
            row.Cells.Add(cell);

            row.Cells.Add(BuildCell(diff.Right.Name, diff.IsNameDifferent));
            row.Cells.Add(BuildCell(right != null ? right.Name : "Unknown", diff.IsSelectedItemDifferent));
            row.Cells.Add(BuildCell("--", false));
            row.Cells.Add(BuildCell("--", false));
            row.Cells.Add(BuildCell("--", false));

            return row;
        }

        /// <summary>
        /// Logic values are shown through ToString. The unit, min and max columns show "--".
        /// </summary>
        public TableRow Build(LogicResult diff)
        {
            TableRow row = new TableRow()
            {
                Cells =
                {
                    BuildCell(LineNum.ToString(), false),
                    BuildCell(diff.Left.Name, diff.IsNameDifferent)
                }
            };
            
            row.Cells.Add(BuildCell(diff.Left.Value.ToString(), diff.IsValueDifferent));
            row.Cells.Add(BuildCell("--", false));
            row.Cells.Add(BuildCell("--", false));
            row.Cells.Add(BuildCell("--", false));

            var cell = BuildCell(LineNum.ToString(), false);
            cell.BorderThickness = new Thickness(1, 0, 0, 1);
            row.Cells.Add(cell);

            row.Cells.Add(BuildCell(diff.Right.Name, diff.IsNameDifferent));
            row.Cells.Add(BuildCell(diff.Right.Value.ToString(), diff.IsValueDifferent));
            row.Cells.Add(BuildCell("--", false));
            row.Cells.Add(BuildCell("--", false));
            row.Cells.Add(BuildCell("--", false));

            return row;
        }

        public TableRow Build(DoesNotExistResult diff)
        {
            // A single cell across all twelve columns names the item and the file it is missing
            // from.
            TableRow row = new TableRow()
            {
                Cells =
                {
                    BuildCell(diff.Left == null ? diff.Right.Name + ": DOES NOT EXIST in the left file" : diff.Left.Name + ": DOES NOT EXIST in the right file", true)
                }
            };
            // Spanning all twelve columns makes the single message cell fill the row. This message
            // cell is always highlighted.
            row.Cells[0].ColumnSpan = 12;

            return row;
        }

        /// <summary>
        /// Dispatches on the runtime type of the result. The first matching type wins, so the order
        /// of the checks matters if one result type derives from another. Any other type returns an
        /// empty TableRow and leaves LineNum unchanged.
        /// </summary>
        public TableRow BuildComparison(CompareParameters diff, Table t)
        {
            TableRow row = new TableRow();
            
            if (diff is NumericResult)
            {
                // LineNum is incremented before Build runs, so the first row is numbered 1.
                LineNum++;

                NumericResult res = (NumericResult)diff;
                // The left item supplies the unit formats for both halves of the numeric row.
                NumericParItem item = (NumericParItem)diff.Left;

                row = Build(item, res, res.LeftUnits, res.RightUnits);
            }
            else if (diff is ListResult)
            {
                LineNum++;

                row = Build((ListResult)diff);
            }
            else if (diff is LogicConfResult)
            {
                LineNum++;

                row = Build((LogicConfResult)diff);
            }
            else if (diff is LogicResult)
            {
                LineNum++;

                row = Build((LogicResult)diff);
            }
            else if (diff is DoesNotExistResult)
            {
                LineNum++;

                row = Build((DoesNotExistResult)diff);
            }

            return row;
        }
    }
}
