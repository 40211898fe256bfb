using System;
using System.Collections.Generic;
using System.IO;
using Gizmox.WebGUI.Forms;

namespace telvoTia
{
    /// <summary>
    /// Translations of the texts shown, from the language file of the session: Session["language"]
    /// names a file in Data\Language under the data folder (strings_hotelApp_en.ini when unset).
    /// A language file has one "key=value" line per text; lines starting with ';' or '[' are not
    /// read. A key with no translation is shown as it is.
    /// </summary>
    public static class Language
    {
        public const string DefaultFile = "strings_hotelApp_en.ini";
        private static readonly Dictionary<string, Dictionary<string, string>> _files = new Dictionary<string, Dictionary<string, string>>();

        public static string GetTranslation(string key)
        {
            object language = VWGContext.Current.Session["language"];
            Dictionary<string, string> texts = GetTexts(language == null ? DefaultFile : language.ToString().Trim());
            string text;
            if (!texts.TryGetValue(key.Trim(), out text))
            {
                return key;
            }
            // Blanks around the key are kept around its text, e.g. "An exception occurred " + name.
            return key.Substring(0, key.Length - key.TrimStart().Length) + text + key.Substring(key.TrimEnd().Length);
        }

        /// <summary>
        /// Shows the control and the controls below it in the session's language: their Text (not
        /// that of text and list boxes, which hold data), list column headers and tool bar buttons.
        /// </summary>
        internal static void Translate(Control ctrl)
        {
            if (!(ctrl is TextBox || ctrl is ListControl) && ctrl.Text != string.Empty)
            {
                ctrl.Text = GetTranslation(ctrl.Text);
            }
            if (ctrl is ListView)
            {
                foreach (ColumnHeader column in ((ListView)ctrl).Columns)
                {
                    column.Text = GetTranslation(column.Text);
                }
            }
            if (ctrl is ToolBar)
            {
                foreach (ToolBarButton button in ((ToolBar)ctrl).Buttons)
                {
                    button.Text = GetTranslation(button.Text);
                }
            }
            foreach (Control child in ctrl.Controls)
            {
                Translate(child);
            }
        }

        /// <summary>
        /// The texts of one language file, read once; a missing file gives no texts.
        /// </summary>
        private static Dictionary<string, string> GetTexts(string fileName)
        {
            lock (_files)
            {
                Dictionary<string, string> texts;
                if (!_files.TryGetValue(fileName, out texts))
                {
                    texts = new Dictionary<string, string>();
                    string path = Path.Combine(Path.Combine(Utilities.AppDataPath, Utilities.LangFolder), fileName);
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            int eq = line.IndexOf('=');
                            if (eq > 0 && !line.StartsWith(";") && !line.StartsWith("["))
                            {
                                texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                            }
                        }
                    }
                    _files[fileName] = texts;
                }
                return texts;
            }
        }
    }
}
