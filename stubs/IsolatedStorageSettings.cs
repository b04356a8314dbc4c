// Stand-in for the phone's IsolatedStorageSettings: the app's settings, kept in a file on this machine
// (in $PHONE_STORAGE when that is set) and saved when the game closes, as the phone does.
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private static IsolatedStorageSettings _applicationSettings;

        public static IsolatedStorageSettings ApplicationSettings => _applicationSettings ?? (_applicationSettings = Load());

        private static string FilePath => Path.Combine(Environment.GetEnvironmentVariable("PHONE_STORAGE") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PhoneStandIn",
                Application.Current.GetType().Assembly.GetName().Name), "ApplicationSettings.txt");

        public bool Contains(string key)
        {
            return ContainsKey(key);
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, this.Select(setting => setting.Key + "\t" + setting.Value));
        }

        // A new start of the game reads the settings again.
        internal static void Reset()
        {
            _applicationSettings = null;
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            foreach (var line in File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0])
            {
                var setting = line.Split('\t');
                // Values come back as strings here, unlike on the phone, where each value keeps
                // its type.
                settings[setting[0]] = setting[1];
            }
            return settings;
        }
    }
}
