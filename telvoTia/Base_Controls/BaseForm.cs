using System;
using Gizmox.WebGUI.Forms;

namespace telvoTia
{
    /// <summary>
    /// Base of the dialogs: their title and designer texts are translation keys (for example
    /// checkindlg.title), shown translated when the dialog loads.
    /// </summary>
    public class BaseForm : Form
    {
        protected override void OnLoad(EventArgs e)
        {
            Language.Translate(this);
            base.OnLoad(e);
        }
    }
}
