using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace telvoTia
{
    /// <summary>
    /// The settings the web UI reads from the hotel configuration file (Utilities.ConfFile under
    /// the data folder), which the service also reads.
    /// </summary>
    public static class ConfigurationManager
    {
        private static readonly Dictionary<string, string> _appSettings = new Dictionary<string, string>();

        /// <summary>
        /// The log settings under appSettings (log_filename, log_level, log_size) by name; one
        /// missing from the file reads as empty, and Utilities uses its default.
        /// </summary>
        public static Dictionary<string, string> AppSettings
        {
            get { return _appSettings; }
        }

        /// <summary>
        /// Loads the configuration file, without locking it for the service, fills AppSettings
        /// from it and returns it.
        /// </summary>
        public static XmlDocument InitSettings()
        {
            XmlDocument doc = new XmlDocument();
            using (Stream stream = File.Open(Path.Combine(Utilities.AppDataPath, Utilities.ConfFile), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                doc.Load(stream);
            }
            _appSettings.Clear();
            foreach (string name in new[] { "log_filename", "log_level", "log_size" })
            {
                XmlNode node = doc.SelectSingleNode("appSettings/" + name);
                _appSettings[name] = node != null ? node.InnerText.Trim() : string.Empty;
            }
            return doc;
        }
    }
}
