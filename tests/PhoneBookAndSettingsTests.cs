/*
 * Checks the phone-book files rewritten in the provisioning folder under Utilities.DataFolder
 * after check-in and check-out. Also checks the settings read from Bin/3CXHotelConfFile.xml by the
 * MessageHandler class constructor and by ConfigurationManager.InitSettings. Read returns a file
 * as text, and Values returns the inner text of every XPath match in document order. Settings
 * tests force the static constructor with RunClassConstructor, and the fallback test rewrites the
 * file, then restores it and reloads in finally so later tests see the shipped values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using syleZa;
using TCX.Configuration;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Phone books written on check-in and check-out, settings read from the file
    /// </summary>
    public class PhoneBookAndSettingsTests
    {
        static readonly string Provisioning = Path.Combine(Utilities.DataFolder, "3CX/Data/Http/Interface/provisioning");

        static string Read(string file)
        {
            return File.ReadAllText(Path.Combine(Provisioning, file));
        }

        static string[] Values(string file, string xpath)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(Provisioning, file));
            // Document order is kept, so the asserts below also check the order of the entries.
            return doc.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        [Fact]
        public void CheckInAndOutRewriteThePhoneBooks()
        {
            // The folder is created and the per-device file deleted up front, so a file left by an
            // earlier run cannot satisfy the checks.
            Directory.CreateDirectory(Provisioning);
            string perMac = Path.Combine(Provisioning, "000413000101-directory.xml");
            File.Delete(perMac);
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                // A personal entry of 101; its padded number " 555 " is expected back trimmed as
                // "555" in the per-device file only.
                Harness.Ext("101").PhoneBook.Add(new PhoneBookEntry { FirstName = "Zed", LastName = "Taxi", PhoneNumber = " 555 " });
                h.Send("GI|RN101|GNSmith|GFJohn|");
                Assert.Equal("Anna Smith,103\nFront Desk,100\nJohn Smith,101\n", Read("aastra_phonebook.csv").Replace("\r", ""));
                // Each format lays names out its own way: last name alone, "Last First", first
                // name alone or "First Last", with the same entry order everywhere.
                Assert.Equal(new[] { "Smith", "Desk", "Smith" }, Values("gs_phonebook.xml", "/AddressBook/Contact/LastName"));
                Assert.Equal(new[] { "103", "100", "101" }, Values("gs_phonebook.xml", "/AddressBook/Contact/Phone/phonenumber"));
                Assert.Equal(new[] { "Smith Anna", "Desk Front", "Smith John" }, Values("snom_phonebook.xml", "/tbook/item/name"));
                Assert.Equal(new[] { "Anna", "Front", "John" }, Values("000000000000-directory.xml", "/directory/item_list/item/fn"));
                Assert.Equal(new[] { "Smith Anna", "Desk Front", "Smith John" }, Values("yealink_phonebook.xml", "/XXXIPPhoneDirectory/DirectoryEntry/Name"));
                Assert.Equal(new[] { "103", "100", "101" }, Values("cisco_phonebook.xml", "/CiscoIPPhoneDirectory/DirectoryEntry/Telephone"));
                Assert.Equal(new[] { "Anna Smith", "Front Desk", "John Smith" }, Values("3CXPhone-directory.xml", "/tbook/contact/DisplayName"));
                // The per-device file lists the shared entries and then the personal one.
                Assert.Equal(new[] { "103", "100", "101", "555" }, Values(perMac, "/directory/item_list/item/ct"));

                // With PERS_PHBK_ONLY set to 1, the per-device file holds only the personal
                // entries after the next rewrite.
                PhoneSystem.Root.Parameters.Add(new Parameter { Name = "PERS_PHBK_ONLY", Value = "1" });
                // Check-out removes 101 from the shared lists.
                h.Send("GO|RN101|");
                Assert.Equal("Anna Smith,103\nFront Desk,100\n", Read("aastra_phonebook.csv").Replace("\r", ""));
                Assert.Equal(new[] { "Zed" }, Values(perMac, "/directory/item_list/item/fn"));
            }
        }

        [Fact]
        public void SettingsComeFromTheShippedFile()
        {
            ServiceSetup.Init();
            // RunClassConstructor runs the static constructor at most once per process, so the
            // values are those from the first load.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(MessageHandler).TypeHandle);
            Assert.Equal("log_filename=HotelService.log log_level=65535 log_size=2048 ip_pms=127.0.0.1 port_pms=5010 protocol=Fidelio tenant_name=Hotel wakeup_DR=800 Build=1 AvProfile=Available AwayProfile=Away",
                string.Join(" ", new[] { "log_filename", "log_level", "log_size", "ip_pms", "port_pms", "protocol", "tenant_name", "wakeup_DR", "Build", "AvProfile", "AwayProfile" }.Select(k => k + "=" + Harness.Settings[k])));
            Assert.Equal(new[] { "Rooms" }, Utilities.ExistGroups);
            // The expected sizes are given as 20480 KB in bytes.
            Assert.Equal(20480 * 1024, Utilities.MaxMinibarLogSize);
            Assert.Equal(20480 * 1024, Utilities.MaxCallChargeLogSize);
            Assert.False(Utilities.HasToRequestDbSwapOnStartUp);
            Assert.Contains("Log version: 1.0.1", File.ReadAllText(ServiceSetup.LogFile));
        }

        /// <summary>
        /// In the first case, an empty Build falls back to 1000 and the unknown profile Bogus to
        /// Available, while the away profile keeps its spaces. GROUPS drops the empty item and
        /// lists MANAGEMENT wrapped in "__" after Rooms. For unreadable XML every key takes its
        /// default and ip_pms is empty, hence the trailing space.
        /// </summary>
        [Theory]
        [InlineData("<appSettings><Build/><GROUPS>MANAGEMENT,,Rooms</GROUPS><AvProfile>Bogus</AvProfile><AwayProfile> Out of office </AwayProfile></appSettings>",
            "1000 Available Out of office ", "Rooms,__MANAGEMENT__")]
        [InlineData("not xml", "1000 Available Away ", "Rooms")]
        public void SettingsFallBackWhereTheFileSaysNothingUsable(string content, string expected, string groups)
        {
            ServiceSetup.Init();
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(MessageHandler).TypeHandle);
            string conf = Path.Combine(ServiceSetup.DataPath, "Bin/3CXHotelConfFile.xml");
            string original = File.ReadAllText(conf);
            Dictionary<string, string> settings = Harness.Settings;
            // The static InitSettings is looked up by name in the service assembly and invoked
            // without arguments.
            var initSettings = typeof(MessageHandler).Assembly.GetType("syleZa.ConfigurationManager").GetMethod("InitSettings");
            try
            {
                File.WriteAllText(conf, content);
                // Clearing first means values from the earlier load cannot satisfy the asserts.
                settings.Clear();
                initSettings.Invoke(null, null);
                Assert.Equal(expected, string.Join(" ", new[] { "Build", "AvProfile", "AwayProfile", "ip_pms" }.Select(k => settings[k])));
                Assert.Equal(groups, string.Join(",", Utilities.ExistGroups));
            }
            finally
            {
                // Restores the shipped file and reloads, so the shared settings dictionary is back
                // to normal.
                File.WriteAllText(conf, original);
                settings.Clear();
                initSettings.Invoke(null, null);
            }
        }
    }
}
