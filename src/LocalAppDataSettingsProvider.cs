/*
 * Persists application settings as one XML file at
 * LocalApplicationData\CompanyName\AppName\settings.config for the .NET settings framework. The
 * SettingsXML property loads the file once on first use and caches it. GetPropertyValues reads
 * each property through GetValue, and SetPropertyValues writes each one through SetValue into that
 * cached document before saving the whole file. A property that carries a
 * SettingsManageabilityAttribute is stored directly under the Settings root; any other property
 * goes under a child element named after the current machine, so one file can hold per-host
 * values. A failed load starts an empty document and a failed save is ignored; because the class
 * is marked Obsolete with the error flag, any reference to it fails compilation.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace PrireNor.PM.ApplicationInfo
{
    /// <summary>
    /// Stores configuration information in the %Local Settings%\Application Data folder,
    /// using local hostnames where necessary. Useful when the application's installation (.exe)
    /// is maintained in a server share for example.
    /// </summary>
    [Obsolete("Not used anymore. Use UserSettingsProvider instead.", true)]
    public class LocalAppDataSettingsProvider : SettingsProvider
    {
        #region Variables, Properties and Constructors

        /// <summary>
        /// Root element name, used when the empty document is created and when children are
        /// appended; the XPath queries spell "Settings/" out literally.
        /// </summary>
        const string SETTINGSROOT = "Settings";
        const string SETTINGSFILENAME = "settings.config";

        public override string ApplicationName
        {
            // Always reports AppName; the empty setter discards anything the framework assigns.
            get { return AppName; }
            set { }
        }

        #endregion Variables, Properties and Constructors

        #region Static Functions

        public static string AppName
        {
            get
            {
                // ProductName comes from the assembly attributes; when it is blank or only
                // whitespace the executable's file name is used instead, e.g. C:\Apps\Tool.exe
                // gives "Tool".
                if (Application.ProductName.Trim().Length > 0)
                    return Application.ProductName;

                return Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            }
        }

        public static string AppSettingsPath
        {
            get
            {
                // The result has the form LocalApplicationData\CompanyName\AppName, for example
                // ...\Local\Acme\Tool.
                var _currentSettingsPath = System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.LocalApplicationData);
                _currentSettingsPath = Path.Combine(_currentSettingsPath, Application.CompanyName);
                _currentSettingsPath = Path.Combine(_currentSettingsPath, AppName);

                // Created on every read, so both load and save can assume the folder exists;
                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(_currentSettingsPath))
                    Directory.CreateDirectory(_currentSettingsPath);

                return _currentSettingsPath;
            }

        }

        #endregion Static Functions

        #region Virtual Functions

        /// <summary>
        /// Load and save both combine this name with GetAppSettingsPath, so a subclass override
        /// changes both the same way.
        /// </summary>
        public virtual string GetAppSettingsFilename()
        {
            return SETTINGSFILENAME;
        }

        public virtual string GetAppSettingsPath()
        {
            return AppSettingsPath;
        }

        #endregion Virtual Functions

        #region Overridden Functions

        public override SettingsPropertyValueCollection
            GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            //Create new collection of values
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();

            //Iterate through the settings to be retrieved
            foreach (SettingsProperty setting in collection)
            {
                // IsDirty starts false because the value was just read; the string in
                // SerializedValue is turned into the property's type only when PropertyValue is
                // first read.
                SettingsPropertyValue value = new SettingsPropertyValue(setting);
                value.IsDirty = false;
                value.SerializedValue = GetValue(setting);
                values.Add(value);
            }
            return values;
        }

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            // Passes ApplicationName rather than the supplied name, so the provider's Name becomes
            // the application name whatever the configuration declares.
            base.Initialize(this.ApplicationName, config);
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            // Every value in the collection is written into the in-memory document, then the file
            // is saved once.
            foreach (SettingsPropertyValue propVal in collection)
                SetValue(propVal);

            try
            {
                // If saving fails, the cached document still holds the new values for this
                // session, but the file on disk is left as it was.
                SettingsXML.Save(Path.Combine(GetAppSettingsPath(), GetAppSettingsFilename()));
            }
            catch (Exception) { /* Ignore if can't save. */ }
        }

        #endregion Overridden Functions

        #region Private Functions

        private string GetValue(SettingsProperty setting)
        {
            string ret = "";

            try
            {
                // A missing node makes SelectSingleNode return null, and the resulting InnerText
                // access throws into the catch below; e.g. on machine PC1 the non-roaming setting
                // Zoom is read from "Settings/PC1/Zoom".
                if (IsRoaming(setting))
                    ret = SettingsXML.SelectSingleNode("Settings/" + setting.Name).InnerText;
                else
                    ret = SettingsXML.SelectSingleNode("Settings/" + Environment.MachineName + "/" + setting.Name).InnerText;
            }
            catch
            {
                // Any failure, whether a missing node or a query that throws, falls back to the
                // property's default, or to an empty string when there is none.
                if (setting.DefaultValue != null)
                    ret = setting.DefaultValue.ToString();
                else
                    ret = "";
            }
            return ret;
        }

        private bool IsRoaming(SettingsProperty prop)
        {
            // Only the presence of the attribute counts; its value is not inspected.
            foreach (System.Collections.DictionaryEntry Attrib in prop.Attributes)
            {
                if (Attrib.Value is System.Configuration.SettingsManageabilityAttribute)
                    return true;
            }

            return false;
        }

        private void SetValue(SettingsPropertyValue propVal)
        {
            XmlElement SettingNode = null;
            XmlElement MachineNode = null;

            try
            {
                // Uses the same path rule as GetValue, so a value is read back from the place it
                // was written.
                if (IsRoaming(propVal.Property))
                    SettingNode = (XmlElement)SettingsXML.SelectSingleNode("Settings/" + propVal.Name);
                else
                    SettingNode = (XmlElement)SettingsXML.SelectSingleNode("Settings/" +
                        Environment.MachineName + "/" + propVal.Name);
            }
            catch
            {
                // A query that throws is treated like a missing node, so a new element is created
                // below.
                SettingNode = null;
            }

            // Check to see if the node exists, if so then set it's new value
            if (SettingNode != null)
            {
                // Convert.ToString turns a null SerializedValue into an empty string.
                SettingNode.InnerText = Convert.ToString(propVal.SerializedValue);
            }
            else
            {
                if (IsRoaming(propVal.Property))
                {
                    // Store the value as an element of the Settings Node
                    SettingNode = SettingsXML.CreateElement(propVal.Name);
                    SettingNode.InnerText = Convert.ToString(propVal.SerializedValue);
                    // The new element is appended as the last child of the root element.
                    SettingsXML.SelectSingleNode(SETTINGSROOT).AppendChild(SettingNode);
                }
                else
                {
                    // Its machine specific, store as an element of the machine name node,
                    // creating a new machine name node if one doesn't exist.
                    try
                    {
                        // Returns null when there is no node for this machine yet; the null check
                        // below handles that case as well as the catch.
                        MachineNode = (XmlElement)SettingsXML.SelectSingleNode("Settings/" + Environment.MachineName);
                    }
                    catch
                    {
                        MachineNode = SettingsXML.CreateElement(Environment.MachineName);
                        SettingsXML.SelectSingleNode(SETTINGSROOT).AppendChild(MachineNode);
                    }

                    if (MachineNode == null)
                    {
                        MachineNode = SettingsXML.CreateElement(Environment.MachineName);
                        SettingsXML.SelectSingleNode(SETTINGSROOT).AppendChild(MachineNode);
                    }

                    // The setting was not found under this machine, so a fresh element is added to
                    // the existing or newly created machine node.
                    SettingNode = SettingsXML.CreateElement(propVal.Name);
                    SettingNode.InnerText = Convert.ToString(propVal.SerializedValue);
                    MachineNode.AppendChild(SettingNode);
                }
            }
        }

        private XmlDocument SettingsXML
        {
            get
            {
                // If we dont hold an xml document, try opening one.
                // If it doesnt exist then create a new one ready.
                if (m_SettingsXML == null)
                {
                    m_SettingsXML = new XmlDocument();
                    // With no resolver, Load does not fetch external DTDs or entities referenced
                    // by the file.
                    m_SettingsXML.XmlResolver = null;

                    try
                    {
                        // A missing, unreadable or malformed file all end in the catch, which
                        // builds an empty document.
                        m_SettingsXML.Load(Path.Combine(GetAppSettingsPath(), GetAppSettingsFilename()));
                    }
                    catch
                    {
                        // Failed to load the xml file, so lets create a new one.
                        // First we create the xml declaration.

                        XmlDeclaration dec;
                        // Declaration with version 1.0, encoding utf-8 and no standalone
                        // attribute.
                        dec = m_SettingsXML.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
                        m_SettingsXML.AppendChild(dec);

                        // Now create the root settings node
                        XmlNode Settings = m_SettingsXML.CreateNode(XmlNodeType.Element, SETTINGSROOT, "");
                        // An empty root is enough, because SetValue creates child elements as
                        // needed and the first successful save writes it out.
                        m_SettingsXML.AppendChild(Settings);
                    }
                }

                // The same instance is returned on every call, so edits from SetValue build up in
                // it and the file is read only once per provider instance.
                return m_SettingsXML;
            }
        }

        private XmlDocument m_SettingsXML = null;

        #endregion Private Functions
    }
}
