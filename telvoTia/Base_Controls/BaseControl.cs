using System;
using Gizmox.WebGUI.Forms;

namespace telvoTia.Base_Controls
{
    /// <summary>
    /// Base of the pages: their designer texts are translation keys, shown translated when the
    /// page loads. A page that keeps its ToolTip in Tag gets the translated help text of each
    /// picture box as that picture's tool tip.
    /// </summary>
    public class BaseControl : UserControl
    {
        protected override void OnLoad(EventArgs e)
        {
            Language.Translate(this);
            if (Tag is ToolTip)
            {
                SetToolTips(this, (ToolTip)Tag);
            }
            base.OnLoad(e);
        }

        private static void SetToolTips(Control ctrl, ToolTip toolTip)
        {
            foreach (Control child in ctrl.Controls)
            {
                if (child is PictureBox)
                {
                    toolTip.SetToolTip(child, child.Text);
                }
                SetToolTips(child, toolTip);
            }
        }
    }
}
