/*
 * Turns parameter items into a WPF FlowDocument made of titled sections, each holding a table with
 * one row per item. An instance adds blocks to its Document through chainable append methods,
 * while the static BuildDocument overloads build a new document from either a parameter file or a
 * menu tree. Both tree paths first flatten the tree into a dictionary that maps group names to
 * items, then emit one section per entry. Each section's table comes from BuildTable, which checks
 * the concrete item type and uses the BuildValue overloads for the cells. The Build overloads are
 * a separate path that renders a single item as a two-column label and value table.
 */
using ZalroRel.ViewModels;
using ZalroRel.ViewModels.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Table = System.Windows.Documents.Table;
using ListItem = ZalroRel.ViewModels.Items.ListItem;

namespace ZalroRel.View
{
    /// <summary>
    /// Each append call adds its blocks after those already in Document, so the order of the calls
    /// is the order in the rendered document.
    /// </summary>
    public class ParDocumentBuilder
    {
        public ParFile Parfile { get; set; }
        public FlowDocument Document { get; set; }

        /// <summary>
        /// Chains to the other constructor with no file, so Parfile is null and Document starts
        /// empty.
        /// </summary>
        public ParDocumentBuilder() : this(null) { }
        public ParDocumentBuilder(ParFile par)
        {
            Parfile = par;
            Document = new FlowDocument();
        }

        /// <summary>
        /// Wraps the whole string in one paragraph and returns the builder itself so calls can be
        /// chained, as every append method does.
        /// </summary>
        public ParDocumentBuilder appendText(string text) {
            Paragraph p = new Paragraph(new Run(text));
            Document.Blocks.Add(p);
            return this;
        }
        /// <summary>
        /// Adds one section: a large title paragraph followed by the table BuildTable makes from
        /// the items, in the order given. With no items the section still gets its title and an
        /// empty table.
        /// </summary>
        public ParDocumentBuilder appendList(string title, params ParItem[] items) {
            Section section = new Section();
            Paragraph paragraph = new Paragraph(new Run(title)) { FontSize = 32 };
            section.Blocks.Add(paragraph);
            section.Blocks.Add(BuildTable(items));
            Document.Blocks.Add(section);
            return this;
        }
        public ParDocumentBuilder appendMenu(TreeNodeViewModel root) {
            // Get all groups
            Dictionary<string, List<ParItem>> groups = new Dictionary<string, List<ParItem>>();
            foreach (TreeNodeViewModel node in root.Children)
            {
                // Only this exact name is treated as a flat group. Any other name, including one
                // that differs only in case or spacing, goes through the two-level branch.
                if (node.Name == "U0 Utility")
                {
                    List<TreeNodeViewModel> subMenues = node.Children.ToList();
                    List<ParItem> values = new List<ParItem>();
                    foreach (TreeNodeViewModel subMenu in subMenues)
                    {
                        // The cast throws if a leaf's Data is not a ParItem.
                        values.Add((ParItem)subMenu.Data);
                    }
                    // Dictionary.Add throws ArgumentException on a repeated group name, and since
                    // sections are only added after this loop, nothing reaches Document in that
                    // case.
                    groups.Add(node.Name, values);
                }
                else
                {
                    // Here the top-level node is only a container: its children become the group
                    // titles and their children the items, so the top-level name itself never
                    // appears in the document.
                    foreach (TreeNodeViewModel subnode in node.Children)
                    {
                        List<TreeNodeViewModel> subMenues = subnode.Children.ToList();
                        List<ParItem> values = new List<ParItem>();
                        foreach (TreeNodeViewModel subMenu in subMenues)
                        {
                            values.Add((ParItem)subMenu.Data);
                        }
                        // A subnode with the same name as another group, even one under a
                        // different top-level node, throws here.
                        groups.Add(subnode.Name, values);
                    }
                }
            }

            // Append group sections
            foreach (KeyValuePair<string, List<ParItem>> group in groups) {
                // Each group gets the same title-plus-table layout as appendList.
                Section section = new Section();
                Paragraph paragraph = new Paragraph(new Run(group.Key)) { FontSize = 32 };
                section.Blocks.Add(paragraph);
                section.Blocks.Add(BuildTable(group.Value.ToArray()));
                Document.Blocks.Add(section);
            }

            return this;
        }

        /// <summary>
        /// Starts from a new document instead of any builder's Document, and the result has a
        /// single section titled Parameters.
        /// </summary>
        public static FlowDocument BuildDocument(ParFile par)
        {
            // The parameters are copied to an array because BuildTable takes a params array.
            ParItem[] parameters = par.Parameters.ToArray();
            FlowDocument document = new FlowDocument();

            Section parameterSection = new Section();
            Paragraph paragraph = new Paragraph(new Run("Parameters")) { FontSize = 32 };
            parameterSection.Blocks.Add(paragraph);
            parameterSection.Blocks.Add(BuildTable(parameters));
            document.Blocks.Add(parameterSection);

            return document;
        }
        /// <summary>
        /// Produces the same sections as appendMenu, but into a new document rather than an
        /// instance's Document.
        /// </summary>
        public static FlowDocument BuildDocument(TreeNodeViewModel root)
        {
            // Get all groups
            Dictionary<string, List<ParItem>> groups = new Dictionary<string, List<ParItem>>();
            // As in appendMenu, the "U0 Utility" node holds its parameters directly and becomes a
            // single group named after itself. Every other top-level node is a container of
            // groups, two levels above the parameters.
            foreach(TreeNodeViewModel node in root.Children)
            {
                if (node.Name == "U0 Utility")
                {
                    // Leaves become items directly. The continue skips the two-level loop below,
                    // which would otherwise treat each leaf as a group.
                    groups.Add(node.Name, node.Children.Select(leaf => (ParItem)leaf.Data).ToList());
                    continue;
                }
                foreach (TreeNodeViewModel subnode in node.Children)
                {
                    List<TreeNodeViewModel> subMenues = subnode.Children.ToList();
                    List<ParItem> values = new List<ParItem>();
                    foreach(TreeNodeViewModel subMenu in subMenues)
                    {
                        values.Add((ParItem)subMenu.Data);
                    }
                    // As in appendMenu, a repeated group name throws before any document content
                    // is built.
                    groups.Add(subnode.Name, values);
                }
            }

            // Append group sections
            FlowDocument document = new FlowDocument();
            foreach (KeyValuePair<string, List<ParItem>> group in groups)
            {
                Section paragraphSection = new Section();
                Paragraph paragraph = new Paragraph(new Run(group.Key)) { FontSize = 32 };
                paragraphSection.Blocks.Add(paragraph);
                paragraphSection.Blocks.Add(BuildTable(group.Value.ToArray()));
                document.Blocks.Add(paragraphSection);
            }

            return document;
        }

        /// <summary>
        /// Renders one numeric item as a detail table in the order name, value, minimum, default,
        /// maximum. Unlike BuildTable, it shows the default and adds no units or row shading.
        /// </summary>
        public static Table Build(NumericItem item) {
            Table table = new Table();
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());

            TableRowGroup group = new TableRowGroup();
            TableRow nameRow = new TableRow();
            nameRow.Cells.Add(new TableCell(new Paragraph(new Run("Name:"))));
            nameRow.Cells.Add(new TableCell(new Paragraph(new Run(item.Name))));
            TableRow valueRow = new TableRow();
            valueRow.Cells.Add(new TableCell(new Paragraph(new Run("Value:"))));
            valueRow.Cells.Add(new TableCell(new Paragraph(new Run(item.Value.ToString()))));
            TableRow minimumRow = new TableRow();
            minimumRow.Cells.Add(new TableCell(new Paragraph(new Run("Minimum:"))));
            minimumRow.Cells.Add(new TableCell(new Paragraph(new Run(item.Minimum.ToString()))));
            TableRow defaultValueRow = new TableRow();
            defaultValueRow.Cells.Add(new TableCell(new Paragraph(new Run("Default:"))));
            defaultValueRow.Cells.Add(new TableCell(new Paragraph(new Run(item.DefaultValue.ToString()))));
            TableRow maximumRow = new TableRow();
            maximumRow.Cells.Add(new TableCell(new Paragraph(new Run("Maximum:"))));
            maximumRow.Cells.Add(new TableCell(new Paragraph(new Run(item.Maximum.ToString()))));

            // This array fixes the row order, so reordering it reorders the table.
            TableRow[] rows = { nameRow, valueRow, minimumRow, defaultValueRow, maximumRow };
            foreach (TableRow row in rows)
            {
                group.Rows.Add(row);
            }

            table.RowGroups.Add(group);
            return table;
        }
        /// <summary>
        /// Two rows only: the item name and the trimmed name of its selected position.
        /// </summary>
        public static Table Build(ListItem item)
        {
            Table table = new Table();
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());

            TableRowGroup group = new TableRowGroup();
            TableRow nameRow = new TableRow();
            nameRow.Cells.Add(new TableCell(new Paragraph(new Run("Name:"))));
            nameRow.Cells.Add(new TableCell(new Paragraph(new Run(item.Name))));
            TableRow valueRow = new TableRow();
            valueRow.Cells.Add(new TableCell(new Paragraph(new Run("Value:"))));
            valueRow.Cells.Add(new TableCell(new Paragraph(new Run(item.SelectedPosition.Name.Trim()))));

            TableRow[] rows = { nameRow, valueRow };
            foreach (TableRow row in rows)
            {
                group.Rows.Add(row);
            }

            table.RowGroups.Add(group);
            return table;
        }
        /// <summary>
        /// Uses the same two-row layout for a logic configuration item, showing the trimmed name of
        /// the selected entry.
        /// </summary>
        public static Table Build(LogicConfItem item)
        {
            Table table = new Table();
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());

            TableRowGroup group = new TableRowGroup();
            TableRow nameRow = new TableRow();
            nameRow.Cells.Add(new TableCell(new Paragraph(new Run("Name:"))));
            nameRow.Cells.Add(new TableCell(new Paragraph(new Run(item.Name))));
            TableRow valueRow = new TableRow();
            valueRow.Cells.Add(new TableCell(new Paragraph(new Run("Value:"))));
            valueRow.Cells.Add(new TableCell(new Paragraph(new Run(item.SelectedItem.Name.Trim()))));

            TableRow[] rows = { nameRow, valueRow };
            foreach (TableRow row in rows)
            {
                group.Rows.Add(row);
            }

            table.RowGroups.Add(group);
            return table;
        }

        /// <summary>
        /// Value and unit go into separate runs joined by a space, so value "10" and unit "V" give
        /// "10 V"; an empty unit leaves a trailing space.
        /// </summary>
        public static Span BuildValue(string value, string unit) {
            return new Span() { Inlines = { new Run(value), new Run(" " + unit) } };
        }
        public static Span BuildValue(ListItem item)
        {
            Span span = new Span();
            // An unset selection still yields a span with an empty run, so the value cell is
            // present but blank.
            if (item.SelectedPosition == null)
            {
                span.Inlines.Add(new Run(""));
            }
            else 
            {
                span.Inlines.Add(new Run(item.SelectedPosition.Name.Trim()));
            }

            return span;
        }
        /// <summary>
        /// Shows the trimmed name of the selected position as a single run.
        /// </summary>
        public static Span BuildValue(LogicItem item) {
            return new Span() { Inlines = {
                new Run(item.SelectedPosition.Name.Trim())
            }
            };
        }

        public static Span BuildValue(LogicConfItem item)
        {
            Span span = new Span();
            // An unset selection is shown as the text No Function rather than left blank.
            if(item.SelectedItem == null)
            {
                span.Inlines.Add(new Run("No Function"));
            }
            else
            {
                span.Inlines.Add(new Run(item.SelectedItem.Name.Trim()));
            }
            
            return span;
        }

        /// <summary>
        /// Builds the table for one section: an optional header row, then one row per item of a
        /// recognised type. Items of any other type are skipped and leave no row. Numeric rows
        /// carry four cells (name, value, minimum, maximum), the others two (name, value).
        /// </summary>
        private static Table BuildTable(params ParItem[] items) 
        {
            Table table = new Table();
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());

            // Starts false, so the first rendered row keeps the default background and the second
            // is shaded.
            bool toggleColor = false;
            TableRowGroup group = new TableRowGroup();

            // Construct table head for menu 1 parameters
            if (items.Length > 0 && items[0].Menu == 1)
            {
                // Whether the header appears depends only on the first item's Menu; an empty array
                // gives no header and an empty table.
                TableRow headRow = new TableRow();
                headRow.Cells.Add(new TableCell(new Paragraph(new Run("Name"))));
                headRow.Cells.Add(new TableCell(new Paragraph(new Run("Value"))));
                headRow.Cells.Add(new TableCell(new Paragraph(new Run("Minimum"))));
                headRow.Cells.Add(new TableCell(new Paragraph(new Run("Maximum"))));
                // The header uses the same light gray as the shaded data rows.
                headRow.Background = Brushes.LightGray;
                group.Rows.Add(headRow);
            }

            foreach (ParItem item in items)
            {
                TableRow row = new TableRow();
                string name;
                Span valueSpan;
                Span minimumSpan = null;
                Span maximumSpan = null;

                // NumericItem
                if (item is NumericItem numericItem)
                {
                    name = numericItem.Name;
                    // The value and both limits are shown as strings with the unit appended, for
                    // example "0 V" and "10 V".
                    valueSpan = BuildValue(numericItem.Value, numericItem.UnitString);
                    minimumSpan = BuildValue(numericItem.MinimumString, numericItem.UnitString);
                    maximumSpan = BuildValue(numericItem.MaximumString, numericItem.UnitString);

                }
                // ListItem
                else if (item is ListItem)
                {
                    name = ((ListItem)item).Name;
                    valueSpan = BuildValue((ListItem)item);
                }
                // LogicItem
                else if (item is LogicItem)
                {
                    name = ((LogicItem)item).Name;
                    valueSpan = BuildValue((LogicItem)item);
                }
                // LogicConfItem
                else if (item is LogicConfItem)
                {
                    name = ((LogicConfItem)item).Name;
                    valueSpan = BuildValue((LogicConfItem)item);
                }
                else 
                {
                    // Skipping happens before the color toggle, so an unknown item does not shift
                    // the alternation: for the items numeric, unknown, list, the list row is still
                    // shaded.
                    continue;
                }

                // Highlight every second row
                if (toggleColor) { row.Background = Brushes.LightGray; }
                toggleColor = !toggleColor;

                // Build row
                row.Cells.Add(new TableCell(new Paragraph(new Run(name.Trim()))));
                // The value cell takes the span built above for the item's type.
                row.Cells.Add(new TableCell(new Paragraph(valueSpan)));
                // Only numeric items set these spans, so only their rows get the extra minimum and
                // maximum cells.
                if (minimumSpan != null)
                {
                    row.Cells.Add(new TableCell(new Paragraph(minimumSpan)));
                }
                if (maximumSpan != null) 
                {
                    row.Cells.Add(new TableCell(new Paragraph(maximumSpan)));
                }

                group.Rows.Add(row);
            }

            // All rows, header included, are held in this one row group.
            table.RowGroups.Add(group);

            return table;
        }
    }
}
