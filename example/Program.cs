using System;
using PrireNor.PM.ApplicationInfo;

namespace Example
{
    /// <summary>
    /// Usage: Example LANGUAGE [PROJECT-FILE...]. Stores the language and the project files, then
    /// prints the stored preferences. With no argument it only prints.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                PreferencesData.Language = args[0];
                for (int i = 1; i < args.Length; i++)
                    PreferencesData.AddRecentProject(args[i]);
            }

            Console.WriteLine("Language: " + PreferencesData.Language);
            Console.WriteLine("SkipUpdate: " + PreferencesData.SkipUpdate);
            Console.WriteLine("Recent projects:");
            foreach (string project in PreferencesData.RecentProjects)
                Console.WriteLine(project);
        }
    }
}
