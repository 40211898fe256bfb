using System.Collections;
using Gizmox.WebGUI.Forms;

namespace Support
{
    /// <summary>
    /// Orders the rows of the rooms list by room number (the second cell): numbers by value,
    /// then any other names in text order.
    /// </summary>
    public class ExtItemsComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            string a = ((ListViewItem)x).SubItems[1].Text;
            string b = ((ListViewItem)y).SubItems[1].Text;
            long numA, numB;
            bool isNumA = long.TryParse(a, out numA);
            bool isNumB = long.TryParse(b, out numB);
            if (isNumA && isNumB)
            {
                return numA.CompareTo(numB);
            }
            if (isNumA != isNumB)
            {
                return isNumA ? -1 : 1;
            }
            return string.CompareOrdinal(a, b);
        }
    }
}
