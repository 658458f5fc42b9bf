/*
 * Exercises the static PreferencesData members. Typed preferences must survive a reload of the
 * generated settings. The recent-project list must skip null, empty and missing paths, move a
 * re-added file to the front, keep eleven entries at most and drop files deleted since. SkipUpdate
 * is read from and written to PrireNorProcessModeler.exe.config beside the assembly. Real
 * temporary files are created because the tests expect the list to keep only paths that exist on
 * disk.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace PrireNor.PM.ApplicationInfo.Tests
{
    /// <summary>
    /// All tests on Properties.Settings.Default stay in this class, so xunit runs them one at a time.
    /// </summary>
    public class PreferencesDataTests
    {
        [Fact]
        public void TypedPreferencesAreSavedAndReadBack()
        {
            string text = Guid.NewGuid().ToString();
            int number = new Random().Next(1000);
            // Negating the current value makes sure a change is stored, whatever an earlier run
            // left.
            bool flag = !PreferencesData.ShowGrid;

            PreferencesData.Language = text;
            PreferencesData.Mode = "Mode " + text;
            PreferencesData.ShowGrid = flag;
            PreferencesData.Update = flag;
            PreferencesData.WindowLocation = new Point(number, number + 1);
            PreferencesData.WindowSize = new Size(number + 2, number + 3);

            // Drops the values held in memory, so they are read again from the saved user settings.
            ((ApplicationSettingsBase)typeof(PreferencesData).Assembly
                .GetType("PrireNor.PM.ApplicationInfo.Properties.Settings")
                .GetProperty("Default").GetValue(null)).Reload();

            Assert.Equal(text, PreferencesData.Language);
            Assert.Equal("Mode " + text, PreferencesData.Mode);
            Assert.Equal(flag, PreferencesData.ShowGrid);
            Assert.Equal(flag, PreferencesData.Update);
            Assert.Equal(new Point(number, number + 1), PreferencesData.WindowLocation);
            Assert.Equal(new Size(number + 2, number + 3), PreferencesData.WindowSize);
        }

        [Fact]
        public void RecentProjectsIgnoreBadPathsMoveExistingToFrontAndDropDeletedFiles()
        {
            string first = Path.GetTempFileName();
            string second = Path.GetTempFileName();
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            PreferencesData.AddRecentProject(first);
            PreferencesData.AddRecentProject(second);
            // Re-adding first must move it ahead of second instead of listing it twice, as the
            // asserts below check.
            PreferencesData.AddRecentProject(first);
            // Null, empty and nonexistent paths must leave the list unchanged.
            PreferencesData.AddRecentProject(null);
            PreferencesData.AddRecentProject("");
            PreferencesData.AddRecentProject(missing);

            List<string> recent = PreferencesData.RecentProjects;
            // Take(2) because entries from earlier tests or runs can follow the new ones.
            Assert.Equal(new[] { first, second }, recent.Take(2));
            Assert.Single(recent, first);
            Assert.DoesNotContain(missing, recent);

            // The list is read again after the deletion, and the getter is expected to leave out
            // the file that is now gone.
            File.Delete(second);
            recent = PreferencesData.RecentProjects;
            Assert.Equal(first, recent[0]);
            Assert.DoesNotContain(second, recent);
            File.Delete(first);
        }

        [Fact]
        public void RecentProjectsKeepAtMostElevenEntries()
        {
            // Twelve files are one more than the cap, so the oldest must fall off: count 11, with
            // the last added first.
            List<string> files = Enumerable.Range(0, 12).Select(i => Path.GetTempFileName()).ToList();
            files.ForEach(PreferencesData.AddRecentProject);

            List<string> recent = PreferencesData.RecentProjects;
            Assert.Equal(11, recent.Count);
            Assert.Equal(files.Last(), recent[0]);
            files.ForEach(File.Delete);
        }

        [Fact]
        public void SkipUpdateReadsTheShippedModelerConfig()
        {
            Assert.False(PreferencesData.SkipUpdate);
        }

        [Fact]
        public void SkipUpdateSetterKeepsTheOtherSectionsOfTheModelerConfig()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(PreferencesData).Assembly.Location),
                "PrireNorProcessModeler.exe.config");
            string shipped = File.ReadAllText(file);
            string group = "<sectionGroup name=\"modeler\"><section name=\"options\" " +
                "type=\"System.Configuration.AppSettingsSection, System.Configuration\" /></sectionGroup>";
            // Inserts a custom section group and its modeler/options value before appSettings, so
            // the setter must rewrite the file without losing sections it does not own.
            File.WriteAllText(file, shipped.Replace("<appSettings>", "<configSections>" + group +
                "</configSections><modeler><options><add key=\"Theme\" value=\"Dark\" /></options></modeler><appSettings>"));
            try
            {
                PreferencesData.SkipUpdate = true;

                Assert.True(PreferencesData.SkipUpdate);
                Assert.Contains("<add key=\"Theme\" value=\"Dark\" />", File.ReadAllText(file));
            }
            finally
            {
                // Restores the shipped text even when an assert fails, so the other SkipUpdate
                // test still finds its expected false value.
                File.WriteAllText(file, shipped);
            }
        }
    }
}
