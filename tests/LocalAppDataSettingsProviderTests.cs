/*
 * Checks the settings provider by writing through a settings class bound to it by type name.
 * Roaming-managed values are expected directly under the Settings element of settings.config,
 * other user values under an element named for the machine, and a fresh instance must read both
 * back. The provider's folder comes from its static AppSettingsPath property by reflection, and
 * the file is deleted first, so a setting never saved must return its declared default.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using Xunit;

namespace PrireNor.PM.ApplicationInfo.Tests
{
    /// <summary>
    /// The provider's type is obsolete as an error, so a settings class reaches it by name, as
    /// callers of the retired provider do.
    /// </summary>
    [SettingsProvider(ProviderName)]
    public class ProviderSettings : ApplicationSettingsBase
    {
        public const string ProviderName =
            "PrireNor.PM.ApplicationInfo.LocalAppDataSettingsProvider, PrireNor.PM.ApplicationInfo";

        /// <summary>
        /// Roaming manageability decides where this value is expected in the XML: directly under
        /// Settings, not under a machine element.
        /// </summary>
        [UserScopedSetting, SettingsManageability(SettingsManageability.Roaming)]
        public string Shared
        {
            get { return (string)this["Shared"]; }
            set { this["Shared"] = value; }
        }

        /// <summary>
        /// Without roaming manageability, this value is expected under an element named for the
        /// machine.
        /// </summary>
        [UserScopedSetting]
        public string Local
        {
            get { return (string)this["Local"]; }
            set { this["Local"] = value; }
        }

        /// <summary>
        /// Never written, so it must come back as its DefaultSettingValue once the file is gone.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("default")]
        public string Unset
        {
            get { return (string)this["Unset"]; }
        }
    }

    public class LocalAppDataSettingsProviderTests
    {
        [Fact]
        public void ValuesAreKeptInSettingsConfigAndAbsentOnesGiveTheirDefault()
        {
            string file = Path.Combine((string)Type.GetType(ProviderSettings.ProviderName)
                .GetProperty("AppSettingsPath").GetValue(null), "settings.config");
            File.Delete(file);
            // A fresh GUID keeps the checked values from matching anything left by an earlier run.
            string text = Guid.NewGuid().ToString();

            ProviderSettings settings = new ProviderSettings();
            Assert.Equal("default", settings.Unset);
            settings.Shared = "shared " + text;
            settings.Local = "local " + text;
            settings.Save();

            XmlDocument xml = new XmlDocument();
            xml.Load(file);
            Assert.Equal("shared " + text, xml.SelectSingleNode("Settings/Shared").InnerText);
            Assert.Equal("local " + text,
                xml.SelectSingleNode("Settings/" + Environment.MachineName + "/Local").InnerText);

            // A new instance loads through the provider instead of reusing the first instance's
            // values in memory.
            ProviderSettings reread = new ProviderSettings();
            Assert.Equal("shared " + text, reread.Shared);
            Assert.Equal("local " + text, reread.Local);
        }
    }
}
