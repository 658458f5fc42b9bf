/*
 * Gives static get and set access to the user settings in Properties.Settings.Default, plus one
 * flag kept in the application's .exe.config. Getters return the current in-memory values, and
 * nearly every setter assigns a value and then calls Save. Save writes the whole settings store
 * and retries up to 10 times. The RecentProjects getter drops entries whose files no longer exist
 * and then saves, while AddRecentProject changes the list only in memory until the next Save.
 * SkipUpdate goes around user settings: every get or set reopens PrireNorProcessModeler.exe.config
 * in the folder of the executing assembly and reads or writes an appSettings key.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Collections.Specialized;
using System.Threading;
using System.Reflection;

namespace PrireNor.PM.ApplicationInfo
{
    public abstract class PreferencesData
    {
        private const string MODELER_CONFIG_FILE = "PrireNorProcessModeler.exe.config";
        private const string SKIP_UPDATE_KEY = "SkipUpdate";

        /// <summary>
        /// Shared by the SkipUpdate getter and setter and replaced on every access, so the file is
        /// opened fresh each time rather than cached.
        /// </summary>
        private static ExeConfigurationFileMap _fileMap;
        private static System.Configuration.Configuration _config;

        #region Properties

        public static bool AlignGrid
        {
            get { return Properties.Settings.Default.AlignGrid; }
            // The same assign-then-Save pattern repeats below, so setting several properties in a
            // row writes the settings file once per assignment.
            set { Properties.Settings.Default.AlignGrid = value; Save(); }
        }

        public static bool BlackAndWhite
        {
            get { return Properties.Settings.Default.BlackAndWhite; }
            set { Properties.Settings.Default.BlackAndWhite = value; Save(); }
        }

        public static string CurrentVersion
        {
            get { return Properties.Settings.Default.CurrentVersion; }
            set { Properties.Settings.Default.CurrentVersion = value; Save(); }
        }

        public static string DefaultVisioStencil
        {
            get { return Properties.Settings.Default.DefaultVisioStencil; }
            set { Properties.Settings.Default.DefaultVisioStencil = value; Save(); }
        }

        public static bool IsRegistered
        {
            get { return Properties.Settings.Default.IsRegistered; }
            set { Properties.Settings.Default.IsRegistered = value; Save(); }
        }

        public static string Language
        {
            get { return Properties.Settings.Default.Language; }
            set { Properties.Settings.Default.Language = value; Save(); }
        }

        public static bool Maximized
        {
            get { return Properties.Settings.Default.Maximized; }
            set { Properties.Settings.Default.Maximized = value; Save(); }
        }

        public static string Mode
        {
            // Mode is backed by the setting named UserMode.
            get { return Properties.Settings.Default.UserMode; }
            set { Properties.Settings.Default.UserMode = value; Save(); }
        }

        public static string QATLayout
        {
            get { return Properties.Settings.Default.QATLayout; }
            set { Properties.Settings.Default.QATLayout = value; Save(); }
        }

        public static List<string> RecentProjects
        {
            get
            {
                // A new list is returned on each read, so changing it does not change the stored
                // settings.
                List<string> recent_projects = new List<string>();
                if (Properties.Settings.Default.RecentProjects != null)
                {
                    /* Check if files still exist */
                    int count = Properties.Settings.Default.RecentProjects.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (File.Exists(Properties.Settings.Default.RecentProjects[i]))
                            recent_projects.Add(Properties.Settings.Default.RecentProjects[i]);
                        else
                        {
                            // After RemoveAt the next entry moves into index i, so i and count are
                            // both decremented; e.g. with [a, b, c] and b missing, i=1 removes b,
                            // i becomes 0 and count 2, then the loop's i++ checks c at index 1.
                            Properties.Settings.Default.RecentProjects.RemoveAt(i);
                            i--; count--;
                        }
                    }
                    // Saves on every read, even when no entry was removed.
                    Save();
                }
                return recent_projects;
            }
        }

        public static string RegisterReminderDate
        {
            get { return Properties.Settings.Default.RegisterReminderDate; }
            set { Properties.Settings.Default.RegisterReminderDate = value; Save(); }
        }

        public static bool ShowGrid
        {
            get { return Properties.Settings.Default.ShowGrid; }
            set { Properties.Settings.Default.ShowGrid = value; Save(); }
        }

        public static bool ShowWelcomeScreen
        {
            get { return Properties.Settings.Default.ShowWelcomeScreen; }
            set { Properties.Settings.Default.ShowWelcomeScreen = value; Save(); }
        }

        public static bool SkipUpdate
        {
            get
            {
                _fileMap = new ExeConfigurationFileMap();
                // Builds the path from the folder of the assembly containing this code, e.g.
                // C:\App\PrireNorProcessModeler.exe.config.
                _fileMap.ExeConfigFilename = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location) + "\\" + MODELER_CONFIG_FILE;
                // ConfigurationUserLevel.None opens the application-level file itself rather than
                // a per-user copy.
                _config = ConfigurationManager.OpenMappedExeConfiguration(_fileMap, ConfigurationUserLevel.None);

                var skip = true;

                // TryParse accepts "True" or "false" in any case; when the text does not parse it
                // sets skip to false, so the initial true is always overwritten.
                bool.TryParse(_config.AppSettings.Settings[SKIP_UPDATE_KEY].Value, out skip);
                return skip;
            }
            set
            {
                _fileMap = new ExeConfigurationFileMap();
                _fileMap.ExeConfigFilename = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location) + "\\" + MODELER_CONFIG_FILE;
                _config = ConfigurationManager.OpenMappedExeConfiguration(_fileMap, ConfigurationUserLevel.None);

                // bool.ToString stores "True" or "False"; the key must already be present in
                // appSettings, because the indexer returns null for a missing key.
                _config.AppSettings.Settings[SKIP_UPDATE_KEY].Value = value.ToString();
                // Full mode writes every configuration property back to the file, not only the
                // ones that changed.
                _config.Save(ConfigurationSaveMode.Full);
            }
        }

        public static bool SmartAlign
        {
            get { return Properties.Settings.Default.SmartAlign; }
            set { Properties.Settings.Default.SmartAlign = value; Save(); }
        }

        public static string StyleColor
        {
            get { return Properties.Settings.Default.StyleColor; }
            set { Properties.Settings.Default.StyleColor = value; Save(); }
        }

        public static string StyleSchema
        {
            get { return Properties.Settings.Default.StyleSchema; }
            set { Properties.Settings.Default.StyleSchema = value; Save(); }
        }

        public static bool Update
        {
            // Backed by the user-scoped SkipUpdate setting, which is separate from the config-file
            // value behind the SkipUpdate property; the value is returned as stored, not inverted.
            get { return Properties.Settings.Default.SkipUpdate; }
            set { Properties.Settings.Default.SkipUpdate = value; Save(); }
        }

        public static string UserEmail
        {
            get { return Properties.Settings.Default.UserEmail; }
            set { Properties.Settings.Default.UserEmail = value; Save(); }
        }

        public static Point WindowLocation
        {
            get { return Properties.Settings.Default.WindowLocation; }
            set { Properties.Settings.Default.WindowLocation = value; Save(); }
        }

        public static Size WindowSize
        {
            get { return Properties.Settings.Default.WindowSize; }
            set { Properties.Settings.Default.WindowSize = value; Save(); }
        }

        public static bool ShowModeAuto
        {
            get { return Properties.Settings.Default.ShowModeAuto; }
            set { Properties.Settings.Default.ShowModeAuto = value; Save(); }
        }

        public static string WikiServer
        {
            get { return Properties.Settings.Default.WikiServer; }
            set { Properties.Settings.Default.WikiServer = value; Save(); }
        }

        public static string WikiUser
        {
            get { return Properties.Settings.Default.WikiUser; }
            set { Properties.Settings.Default.WikiUser = value; Save(); }
        }

        public static string SharePointServer
        {
            get { return Properties.Settings.Default.SharePointServer; }
            set { Properties.Settings.Default.SharePointServer = value; Save(); }
        }

        public static string SharePointUser
        {
            get { return Properties.Settings.Default.SharePointUser; }
            set { Properties.Settings.Default.SharePointUser = value; Save(); }
        }

        public static string SharePointDocLibrary
        {
            get { return Properties.Settings.Default.SharePointDocLibrary; }
            set { Properties.Settings.Default.SharePointDocLibrary = value; Save(); }
        }

        public static string PrireNorModelerInstanceUID
        {
            get { return Properties.Settings.Default.PrireNorModelerInstanceUID; }
            set { Properties.Settings.Default.PrireNorModelerInstanceUID = value; Save(); }
        }
        #endregion Properties

        public static void AddRecentProject(string project)
        {
            // Created when no list has been saved yet, so the first add can insert into it.
            if (Properties.Settings.Default.RecentProjects == null)
                Properties.Settings.Default.RecentProjects = new StringCollection();

            // Null or empty paths, and paths to files that do not exist, are ignored.
            if (project != null && project != "" && File.Exists(project))
            {
                // An existing entry is removed so the project moves to the front instead of
                // appearing twice.
                if (Properties.Settings.Default.RecentProjects.Contains(project))
                    Properties.Settings.Default.RecentProjects.Remove(project);

                // The cap is checked before inserting: a list of 10 grows to 11, and at 11 the
                // last entry is dropped before the insert, so it stays at 11.
                if (Properties.Settings.Default.RecentProjects.Count > 10)
                    Properties.Settings.Default.RecentProjects.RemoveAt(Properties.Settings.Default.RecentProjects.Count - 1);

                // Newest first, and the RecentProjects getter returns the entries in this order.
                Properties.Settings.Default.RecentProjects.Insert(0, project);
            }

        }

        /// <summary>
        /// Tries to save the settings files 10 times before giving up
        /// </summary>
        public static void Save()
        {
            // Either a successful save (done, with attempts set to 10) or the tenth failure ends
            // the loop.
            bool done = false;
            int attempts = 0;

            do
            {
                try
                {
                    Properties.Settings.Default.Save();
                    done = true;
                    attempts = 10;
                }
                catch (IOException)
                {
                    // An IOException, for example a settings file in use, waits 10 ms before the
                    // next try; any other exception retries at once. After 10 failures Save
                    // returns without reporting the error.
                    Thread.Sleep(10);
                    attempts++;
                }
                catch (Exception)
                {
                    attempts++;
                }
            } while (!done && attempts < 10);
        }
    }
}
