/*
 * Writes the list view as a bordered HTML table for printing. It writes a header row of column
 * labels, then one row for each item from its subitems, and an optional footer row built from a
 * Label stored in Tag. The first column and each item's first subitem are left out.
 */
using System;
using Gizmox.WebGUI.Forms;
using System.Web.UI;
using System.ComponentModel;

namespace telvoTia.Printing
{
    [ToolboxItem(true)]
    public class PrintableListView : ListView, IPrintableControl
    {
        public PrintableListView()
        {
        }

        #region IPrintableControl Members
        void IPrintableControl.Print(HtmlTextWriter objHtmlWriter)
        {
            // WriteBeginTag leaves the tag open, so the attribute is added and then ">" closes it.
            objHtmlWriter.WriteBeginTag("TABLE");
            objHtmlWriter.WriteAttribute("border", "1");
            objHtmlWriter.Write(">");

            //Add headers
            objHtmlWriter.WriteFullBeginTag("TR");
            foreach (ColumnHeader column in this.Columns)
            {
                // Skipping column 0 matches skipping subitem 0 below, so each header stays above
                // its cells.
                if (column != this.Columns[0])
                {
                    objHtmlWriter.WriteFullBeginTag("TD");
                    objHtmlWriter.Write(column.Label);
                    objHtmlWriter.WriteEndTag("TD");
                }
            }
            objHtmlWriter.WriteEndTag("TR");

            //Add details
            foreach (ListViewItem item in this.Items)
            {
                objHtmlWriter.WriteFullBeginTag("TR");
                foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
                {
                    if (subItem != item.SubItems[0])
                    {
                        objHtmlWriter.WriteFullBeginTag("TD");
                        objHtmlWriter.Write(subItem.Text);
                        objHtmlWriter.WriteEndTag("TD");
                    }
                }
                objHtmlWriter.WriteEndTag("TR");
            }

            if (this.Tag != null && this.Tag is Label)
            {
                Label objLabel = this.Tag as Label;
                // Empty parts are dropped. Example: "Total: 45.00" gives "Total", centred over
                // three columns, and " 45.00", right aligned over two. Text after a second colon
                // is not printed.
                string[] args = objLabel.Text.Split(new char[]{':'},StringSplitOptions.RemoveEmptyEntries);
                objHtmlWriter.WriteFullBeginTag("TR");
                objHtmlWriter.WriteBeginTag("TD");
                objHtmlWriter.WriteAttribute("align", "center");
                objHtmlWriter.WriteAttribute("colspan", "3");
                objHtmlWriter.Write(">");
                objHtmlWriter.Write(args[0]);
                objHtmlWriter.WriteEndTag("TD");
                if (args.Length > 1)
                {
                    objHtmlWriter.WriteBeginTag("TD");
                    objHtmlWriter.WriteAttribute("align", "right");
                    objHtmlWriter.WriteAttribute("colspan", "2");
                    objHtmlWriter.Write(">");
                    objHtmlWriter.Write(args[1]);
                    objHtmlWriter.WriteEndTag("TD");
                }

                objHtmlWriter.WriteEndTag("TR");
            }
            objHtmlWriter.WriteEndTag("TABLE");
        }
        #endregion
    }
}
