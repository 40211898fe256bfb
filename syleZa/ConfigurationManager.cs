/*
 * Loads settings from an XML file in the application data folder into a static string dictionary.
 * Some values, such as the log size limits, the database-swap flag and the group list, go straight
 * into static members of Utilities instead. InitSettings must run before AppSettings is read. Each
 * key is added only when it is absent, so a later call keeps earlier values. If opening or parsing
 * fails, the catch block fills in the missing core keys with empty strings or defaults, and after
 * either path the Build value is appended to Utilities.sVersion.
 */
namespace syleZa
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Collections.Generic;

	internal class ConfigurationManager
	{
		/// <summary>
		/// Allowed profile names; AvProfile and AwayProfile must match one exactly, case included,
		/// or they are reset to defaults.
		/// </summary>
		static List<string> _profNameLst;

		public static Dictionary<string, string> AppSettings
		{
			get { return _appSettings; }
		}

		public static void InitSettings()
		{
			try
			{
				var xmlDoc = new XmlDocument();

				_profNameLst = new List<string> {"Available", "Away", "Out of office", "Custom 1", "Custom 2"};

				// FileShare.ReadWrite lets the file be opened while another process has it open; a
				// missing or unreadable file throws here and control passes to the catch block.
				using (var iStream = File.Open(Path.Combine(Utilities.AppDataPath, Utilities.ConfFile), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
				{
					xmlDoc.Load(iStream);
				}

				// Reused by every lookup below through assignment inside each conditional
				// expression.
				XmlNode node = null;
				if (!_appSettings.ContainsKey("log_level"))
				{
					// A missing element still adds the key, with an empty string, so later indexer
					// reads find it.
					_appSettings.Add("log_level", (node = xmlDoc.SelectSingleNode("appSettings/Hotel_Service_Module/log_level")) != null ? node.InnerText : "");
				}
				if (!_appSettings.ContainsKey("log_filename"))
				{
					_appSettings.Add("log_filename", (node = xmlDoc.SelectSingleNode("appSettings/Hotel_Service_Module/log_filename")) != null ? node.InnerText : "");
				}
				if (!_appSettings.ContainsKey("log_size"))
				{
					_appSettings.Add("log_size", (node = xmlDoc.SelectSingleNode("appSettings/Hotel_Service_Module/log_size")) != null ? node.InnerText : "");
				}
				if (!_appSettings.ContainsKey("minibarlog_size"))
				{
					// The XML value is in kilobytes: if StringToInt yields 512, the limit becomes
					// 524288 bytes; without the element the current Utilities value stays.
					Utilities.MaxMinibarLogSize = (node = xmlDoc.SelectSingleNode("appSettings/Hotel_Service_Module/minibarlog_size")) != null ? Utilities.StringToInt(node.InnerText) * 1024 : Utilities.MaxMinibarLogSize;
				}
				if (!_appSettings.ContainsKey("callchargelog_size"))
				{
					Utilities.MaxCallChargeLogSize = (node = xmlDoc.SelectSingleNode("appSettings/Hotel_Service_Module/callchargelog_size")) != null ? Utilities.StringToInt(node.InnerText) * 1024 : Utilities.MaxCallChargeLogSize;
				}
				if (!_appSettings.ContainsKey("has_to_request_db_swap_on_start_up"))
				{
					// Convert.ToBoolean accepts "true" or "false" in any case; other text throws
					// FormatException, which skips the remaining reads and runs the catch block.
					Utilities.HasToRequestDbSwapOnStartUp = (node = xmlDoc.SelectSingleNode("appSettings/Hotel_Service_Module/has_to_request_db_swap_on_start_up")) != null ? Convert.ToBoolean(node.InnerText) : Utilities.HasToRequestDbSwapOnStartUp;
				}
				if (!_appSettings.ContainsKey("ip_pms"))
				{
					_appSettings.Add("ip_pms", (node = xmlDoc.SelectSingleNode("appSettings/Hotel_Service_Module/ip_pms")) != null ? node.InnerText : "");
				}
				if (!_appSettings.ContainsKey("port_pms"))
				{
					_appSettings.Add("port_pms", (node = xmlDoc.SelectSingleNode("appSettings/Hotel_Service_Module/port_pms")) != null ? node.InnerText : "");
				}
				if (!_appSettings.ContainsKey("protocol"))
				{
					_appSettings.Add("protocol", (node = xmlDoc.SelectSingleNode("appSettings/Hotel_Service_Module/protocol")) != null ? node.InnerText : "");
				}
				if (!_appSettings.ContainsKey("tenant_name"))
				{
					_appSettings.Add("tenant_name", (node = xmlDoc.SelectSingleNode("appSettings/Hotel_Service_Module/tenant_name")) != null ? node.InnerText : "");
				}
				if (!_appSettings.ContainsKey("wakeup_DR"))
				{
					_appSettings.Add("wakeup_DR", (node = xmlDoc.SelectSingleNode("appSettings/Hotel_Service_Module/wakeup_DR")) != null ? node.InnerText : "");
				}
				if (!_appSettings.ContainsKey("Build"))
				{
					// Build comes from the element's first attribute, not its text, and defaults
					// to "1000".
					_appSettings.Add("Build", (node = xmlDoc.SelectSingleNode("appSettings/Build")) != null && node.Attributes.Count > 0 ? node.Attributes[0].Value : "1000");
				}
				if (!_appSettings.ContainsKey("GROUPS"))
				{
					// Split drops empty entries but does not trim, so "A,,MANAGEMENT" gives ["A",
					// "MANAGEMENT"] while "A, B" keeps " B".
					var strGroups = ((node = xmlDoc.SelectSingleNode("appSettings/GROUPS")) == null) ? new string [0] : node.InnerText.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);

					Utilities.ExistGroups = new List<string>(strGroups);
					// Remove drops only the first match, and the renamed entry is added at the end
					// of the list.
					if (Utilities.ExistGroups.Contains("MANAGEMENT"))
					{
						Utilities.ExistGroups.Remove("MANAGEMENT");
						Utilities.ExistGroups.Add("__MANAGEMENT__");
					}
				}
				if (!_appSettings.ContainsKey("AvProfile"))
				{
					_appSettings.Add("AvProfile", (node = xmlDoc.SelectSingleNode("appSettings/AvProfile")) != null ? node.InnerText.Trim() : "");
				}
				// A value such as "away" in lowercase is not in the list, so it is replaced with
				// "Available".
				if (_appSettings["AvProfile"] == String.Empty || !_profNameLst.Contains(_appSettings["AvProfile"]))
				{
					_appSettings["AvProfile"] = "Available";
				}
				if (!_appSettings.ContainsKey("AwayProfile"))
				{
					_appSettings.Add("AwayProfile", (node = xmlDoc.SelectSingleNode("appSettings/AwayProfile")) != null ? node.InnerText.Trim() : "");
				}
				if (_appSettings["AwayProfile"] == String.Empty || !_profNameLst.Contains(_appSettings["AwayProfile"]))
				{
					_appSettings["AwayProfile"] = "Away";
				}
			}
			catch
			{
				if (!_appSettings.ContainsKey("log_level"))
				{
					_appSettings.Add("log_level", String.Empty);
				}
				if (!_appSettings.ContainsKey("log_filename"))
				{
					_appSettings.Add("log_filename", String.Empty);
				}
				if (!_appSettings.ContainsKey("log_size"))
				{
					_appSettings.Add("log_size", String.Empty);
				}
				if (!_appSettings.ContainsKey("ip_pms"))
				{
					_appSettings.Add("ip_pms", String.Empty);
				}
				if (!_appSettings.ContainsKey("port_pms"))
				{
					_appSettings.Add("port_pms", String.Empty);
				}
				if (!_appSettings.ContainsKey("tenant_name"))
				{
					_appSettings.Add("tenant_name", String.Empty);
				}
				if (!_appSettings.ContainsKey("wakeup_DR"))
				{
					_appSettings.Add("wakeup_DR", String.Empty);
				}
				if (!_appSettings.ContainsKey("Build"))
				{
					_appSettings.Add("Build", "1000");
				}

				if (!_appSettings.ContainsKey("AvProfile"))
				{
					// The indexer adds the key when absent, which has the same effect as Add here.
					_appSettings["AvProfile"] = "Available";
				}
				if (!_appSettings.ContainsKey("AwayProfile"))
				{
					_appSettings["AwayProfile"] = "Away";
				}
			}
			// Appends on every call, so calling InitSettings twice appends the Build value twice.
			Utilities.sVersion += _appSettings["Build"];
		}

		private static Dictionary<string, string> _appSettings = new Dictionary<string, string>();
	}
}
