/*
 * Writes a parameter file as one HTML page onto a StreamWriter supplied by the caller. Export
 * emits the head with a stylesheet read from an embedded resource, builds the menu tree through
 * MenuFactory and MenuBuilder, and prints a short listing header. It then walks the tree, writing
 * a table header and one row per parameter. Write turns a single tree node into a row according to
 * whether its data is a numeric, list or logic item. Both the header and the rows use
 * par.Drive.IsIxbeza to decide whether a Default column appears, so the two stay aligned.
 */
using ZalroRel.View.Builders;
using ZalroRel.ViewModels;
using ZalroRel.ViewModels.Items;
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace ZalroRel.Exporters
{
    /// <summary>
    /// Export stream to HTML format.
    /// </summary>
    public class HtmlExporter : IExporter
    {
        /// <summary>
        /// Owned by the caller: Export writes to it but neither flushes nor disposes it.
        /// </summary>
        public StreamWriter OutputStream { get; set; }

        /// <summary>
        /// File name printed in the listing.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Setup stream for exporting.
        /// </summary>
        /// <param name="s">StreamWriter</param>
        public HtmlExporter(StreamWriter s)
        {
            this.OutputStream = s;
        }

        /// <summary>
        /// Each data type returns after writing its row, so a node matches at most one branch;
        /// nodes of any other type write nothing.
        /// </summary>
        protected void Write(TreeNodeViewModel node, char Menu, bool hasDefault = false)
        {
            var trimmer = new Regex(@"\s{2,}");

            NumericItem item = node.Data as NumericItem;
            if (item != null)
            {
                string displayName = trimmer.Replace(item.Name, " ").PadRight(18, '.');
                string writeDefault = "";
                if (hasDefault)
                {
                    writeDefault = "<td>" + item.DefaultValue.ToString() + "</td>";
                }

                // Numeric cells follow the header order Name, Value, Unit, Minimum, then Default
                // when requested, then Maximum.
                OutputStream.Write("<tr>" +
                    "<td>" + item.Name + "</td>" +
                    "<td>" + item.Value.ToString() + "</td>" +
                    "<td>" + item.UnitString + "</td>" +
                    "<td>" + item.MinimumString + "</td>" +
                    writeDefault +
                    "<td>" + item.MaximumString + "</td>"
                    + "</tr>");
                return;
            }

            ListItem li = node.Data as ListItem;
            if (li != null)
            {
                // Shown when no position is selected; list rows leave the unit, minimum and
                // maximum cells empty.
                string value = "NO FUNCTION";
                string writeDefault = "";
                if (li.SelectedPosition != null)
                    value = li.SelectedPosition.Name;
                // As for numeric rows, the Default cell is emitted only when hasDefault is set; it
                // holds the default only when the list item has one.
                if (hasDefault)
                {
                    writeDefault = "<td>" + (li.HasDefault ? li.DefaultValueString : "") + "</td>";
                }

                string displayName = trimmer.Replace(li.Name, " ").PadRight(18, '.');
                OutputStream.Write("<tr>" +
                    "<td>" + li.Name + "</td>" +
                    "<td>" + value.Trim() + "</td>" +
                    "<td></td>" +
                    "<td></td>" +
                    writeDefault +
                    "<td></td>" +
                    "</tr>");

                return;
            }

            LogicConfItem lc = node.Data as LogicConfItem;
            if (lc != null)
            {
                string writeDefault = "";
                if (hasDefault)
                {
                    // A logic item writes its name, its selected function and an optional default;
                    // a missing selection or default reads "No Function".
                    writeDefault = "<td>" + (lc.DefaultValue != null ? lc.DefaultValue : "No Function") + "</td>";
                }
                OutputStream.Write("<tr>" +
                    "<td>" + lc.Name.Trim() + "</td><td>" +
                    (lc.SelectedItem?.Name ?? "No Function") + "</td>" +
                    writeDefault + "</tr>");
            }
        }

        /// <summary>
        /// Build HTML and push to OutputStream.
        /// </summary>
        /// <param name="par">Complete PAR file.</param>
        public void Export(ParFile par)
        {
            // Nothing is written when either the file or the stream is missing.
            if (par == null) return;
            if (OutputStream == null) return;

            OutputStream.Write("<!DOCTYPE html>" +
                "<html lang=\"en\">" +
                "<head>" +
                "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">" +
                "<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge, chrome=1\"/>" +
                "<style media=\"screen\">"
                );
            // The CSS comes from the manifest resource with this exact name and is copied verbatim
            // into the style element.
            using (StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("ZalroRel.Exporters.HtmlExport.css")))
            {
                this.OutputStream.Write(sr.ReadToEnd());
            }
            OutputStream.Write("</style></head><body>");
            MenuBuilder mb = MenuFactory.Create(par);
            // The tree is configured, built and then populated from par.Parx before any node is
            // read below.
            mb.AllowParameterInMenu = true;
            mb.BuildMenuStructure();
            mb.PopulateMenu(par.Parx);
            OutputStream.Write("<code>");
            // These Write calls use the format overload, so {0} is replaced by the second
            // argument.
            OutputStream.Write("<h1 align=\"center\">{0}</h1>", "Parameter listing");
            OutputStream.Write("<p>" + $"Firmware version: {par.Drive}</p>");
            OutputStream.Write("<p>Filename: {0}</p>", this.FilePath);
            // The "s" format gives a sortable local time in the pattern yyyy-MM-ddTHH:mm:ss.
            OutputStream.Write("<p>Printed on: {0}</p>", DateTime.Now.ToString("s"));
            OutputStream.Write("<p><br></p>");
            OutputStream.Write("<p>Header Notes:</p>");
            OutputStream.Write("<p>This PAR file does not have a header.</p>");
            OutputStream.Write("<hr>");
            OutputStream.Write("</code>");

            OutputStream.Write("<div id=\"TableWrapper\"><table>");
            // There are two layouts. The U0 Utility menu gets one heading and one table header,
            // and its children are written directly as rows. Every other menu turns each child
            // into a subheading with its own table header and writes that child's children as
            // rows.
            foreach (TreeNodeViewModel menu in mb.Root.Children)
            {
                if (menu.Name == "U0 Utility")
                {
                    OutputStream.Write("<tr><th><br>" +
                    $"<h0><b><font size+4>{menu.Name}</font></b></h0>" +
                    "<br></th></tr>");
                    writeTableHeadding(menu, par);
                }

                foreach (TreeNodeViewModel child in menu.Children)
                {
                    if (menu.Name == "U0 Utility")
                    {
                        this.Write(child, 'U', par.Drive.IsIxbeza);
                    }
                    else
                    {

                        OutputStream.Write("<tr><th>" +
                        "<br>" +
                        $"<h0><b><font size+4>{child.Name}</font></b></h0>" +
                        "<br></th></tr>");
                        writeTableHeadding(menu, par);
                        foreach (TreeNodeViewModel item in child.Children)
                        {
                            // The first character of the menu name is passed as the menu letter,
                            // and the drive flag decides whether the rows carry a Default cell.
                            this.Write(item, menu.Name[0], par.Drive.IsIxbeza);
                        }
                    }
                }
                // WriteLine("") only adds a line break to the output text after each menu; it adds
                // no HTML element.
                this.OutputStream.WriteLine("");
            }
            OutputStream.WriteLine("</table></div></body></html>");
        }

        /// <summary>
        /// Header columns follow the drive type: six with a Default column for drives where
        /// IsIxbeza is true, five otherwise.
        /// </summary>
        private void writeTableHeadding(TreeNodeViewModel menuNode, ParFile par)
        {
            // The column order here must match the order of the cells written in Write.
            if (par.Drive.IsIxbeza)
            {
                this.OutputStream.Write("<tr><th>Name</th><th>Value</th><th>Unit</th><th>Minimum</th><th>Default</th><th>Maximuim</th></tr>");
                return;
            }
            this.OutputStream.Write("<tr><th>Name</th><th>Value</th><th>Unit</th><th>Minimum</th><th>Maximuim</th></tr>");
        }
    }
}
