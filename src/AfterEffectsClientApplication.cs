/*
 * Recognises After Effects processes, finds the application's install, plug-in, UXP settings and
 * per-user folders, and adjusts plugin action parameters against embedded lists. On Windows the
 * executable's full path is matched, and its folder serves as both application root and
 * application directory; elsewhere the process name is matched and the product's own directory
 * properties are used. GetPreferencesFilePath builds on GetSettingsDirectory, and both return null
 * when nothing fits. PluginActionParameterExtension loads its two group-name lists and its rename
 * map once, in the static constructor. ApplyBlacklistMap marks matching parameters as unsupported,
 * and ApplyRenameMap skips unsupported ones, so blacklisting first keeps blacklisted names
 * unchanged.
 */
namespace Zalbevan.AfterEffectsPlugin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    #region Adobe application handling

    public class AfterEffectsApplication : AdobeClientApplication
    {
        public AfterEffectsApplication() : base(AefxServiceConstants.PLUGIN_NAME)
        {
        }

        /// <summary>
        /// The Windows pattern needs exactly four digits in the install folder, as in
        /// "...\Adobe\Adobe After Effects 2024\Support Files\AfterFX.exe". The pattern for other
        /// platforms accepts "AfterFX" followed by zero to four digits, so both "AfterFX" and
        /// "AfterFX2024" match.
        /// </summary>
        protected override Boolean IsProcessNameSupported(String processName, String processFilePath)
            => Helpers.IsWindows()
                ? processFilePath.IsMatch(@"^.*\\Adobe\\Adobe After Effects \d{4}\\Support Files\\AfterFX\.exe$")
                : processName.IsMatch(@"^AfterFX\d{0,4}$");
    }

    #endregion

    #region Adobe application directories handling

    public static class AfterEffectsHelpers
    {
        public static Boolean PluginInstalled(AdobeProduct app)
        {
            var pluginsDirectory = GetPluginsDirectory(app);
            // On macOS the plugin is a ".bundle" directory; every other platform checks for a
            // single ".aex" file in the same Plug-ins folder.
            return Helpers.IsMacintosh()
                ? Directory.Exists(Path.Combine(pluginsDirectory, "Zalbevan After Effects Service.bundle"))
                : File.Exists(Path.Combine(pluginsDirectory, "aeltdaeplugin.aex"));
        }

        /// <summary>
        /// The Plug-ins folder is built from this root. Outside Windows it reads InstallDir, while
        /// GetApplicationDirectory reads InstallationDirectory.
        /// </summary>
        public static String GetApplicationRootDirectory(AdobeProduct app)
            => Helpers.IsWindows() ? Path.GetDirectoryName(app.ExecutableFilePath) : app.InstallDir;

        public static String GetApplicationDirectory(AdobeProduct app)
            => Helpers.IsWindows() ? Path.GetDirectoryName(app.ExecutableFilePath) : app.InstallationDirectory;

        public static String GetPluginsDirectory(AdobeProduct app)
            => Path.Combine(GetApplicationRootDirectory(app), "Plug-ins");

        // UXP plugin data directory - The directory for the connector daemon will be opened here
        public static String GetSettingsDirectory()
        {
            // Both paths sit in the user's own folders: the roaming application data folder on
            // Windows, the personal folder elsewhere.
            var root = Helpers.IsWindows()
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Adobe", "UXP/PluginsStorage/PHSP/6")
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Library", "Application Support", "Adobe", "UXP/PluginsStorage/PHSP/6");

            // Callers get null rather than an exception when the UXP storage folder is absent.
            if (!Directory.Exists(root))
            {
                Tracer.Trace("CreativeCloudApplication.GetSettingsDirectory:" + "Settings directory doesn't exist. Not running?");
                return null;
            }

            var parentDirectory = new DirectoryInfo(root);
            // Newest-written folders come first, so when several folders hold a matching
            // "*UDPInfo.json" for this plugin, the most recently written one is returned.
            foreach (var directory in parentDirectory.EnumerateDirectories().OrderByDescending(a => a.LastWriteTime))
            {
                // We've found an UXP plugin data directory - but does it contain our plugin?
                var files = directory.GetFiles($"*{AefxServiceConstants.PLUGIN_NAME}*UDPInfo.json");
                if (files.Length == 0)
                {
                    continue;
                }

                return directory.FullName;
            }

            Tracer.Trace("CreativeCloudApplication.GetSettingsDirectory:" + "Could not locate settings directory. Not running?");
            return null;
        }

        public static String GetPreferencesFilePath()
        {
            try
            {
                var settingsDirectory = GetSettingsDirectory();
                if (settingsDirectory != null)
                {
                    var aedirectory = new DirectoryInfo(settingsDirectory);
                    var files = aedirectory.GetFiles("UXP*");
                    // A path is returned only when exactly one "UXP*" file exists; zero or several
                    // files give null and a warning.
                    if (files.Length == 1)
                    {
                        return files[0].FullName;
                    }
                }

                Tracer.Warning("CreativeCloudApplication.GetPreferencesFilePath:" + "Could not locate settings file. Not running?");
            }
            catch (Exception ex)
            {
                // Exceptions from the directory lookups are logged and also end in null.
                Tracer.Warning(ex, "CreativeCloudApplication.GetPreferencesFilePath:" + "Could not locate settings file. Not running?");
            }

            return null;
        }

        // Settings directory for use by the Zalbevan plugin stored in other files than the preferences file
        public static String GetUserDirectory(AdobeProduct app)
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Zalbevan", app.DisplayName.Replace("Adobe", null));
    }

    #endregion

    #region Plugin action parameter extension

    public static class PluginActionParameterExtension
    {
        /// <summary>
        /// One group name per line, in resource order, empty lines included; the static constructor
        /// fills this on first use of the class.
        /// </summary>
        private static readonly String[] AfterEffectsVersionMap;

        private static readonly String[] AfterEffects180;

        /// <summary>
        /// Keys are the group name followed directly by the display name, with no separator.
        /// </summary>
        private static readonly Dictionary<String, String> PluginActionParameterTranslationDictionary;

        static PluginActionParameterExtension()
        {
            AfterEffectsVersionMap = ReadResourceResultAsArray("AfterEffectsPlugin.Resources.AfterEffectsVersionMap.embedded");
            AfterEffects180 = ReadResourceResultAsArray("AfterEffectsPlugin.Resources.AfterEffects180.embedded");
            PluginActionParameterTranslationDictionary = ReadPluginActionParameterTranslationMap();
        }

        #region Blacklisting and revision mapping actions for Zalbevan software

        public static PluginActionParameter ApplyBlacklistMap(this PluginActionParameter parameter)
        {
            // Avoid versions not supported by Zalbevan action via LocalizableString.Localize()

            SetSupport(AfterEffectsVersionMap);
            SetSupport(AfterEffects180);

            return parameter;

            void SetSupport(IEnumerable<String> list)
            {
                // A group found in either list gets DeviceType.None and localization turned on.
                // The same instance is mutated and returned, so calls can be chained.
                if (list.Any(a => a.EqualsNoCase(parameter.GroupName)))
                {
                    parameter.SetSupportedDevices(DeviceType.None);
                    parameter.SetLocalize(true);
                }
            }
        }

        public static PluginActionParameter ApplyRenameMap(this PluginActionParameter parameter)
        {
            if (parameter.SupportedDevices != DeviceType.None)
            {
                // Example: group "Effects" and display name "Blur" look up the key "EffectsBlur".
                if (PluginActionParameterTranslationDictionary.TryGetValue(parameter.GroupName + parameter.DisplayName, out var value))
                {
                    parameter.DisplayName = value;
                }
            }
            return parameter;
        }

        #endregion

        #region Helpers

        private static Dictionary<String, String> ReadPluginActionParameterTranslationMap()
        {
            // Read resource manifest
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(AAEConstants.AfterEffectsNameMap))
            using (var reader = new StreamReader(stream))
            {
                String line;
                var dictionary = new Dictionary<String, String>();
                // Read and display lines from the file until the end of the file is reached
                while ((line = reader.ReadLine()) != null)
                {
                    // Each line is expected as "group:name:newName", so "Effects:Blur:Gaussian
                    // Blur" maps "EffectsBlur" to "Gaussian Blur". Text after a third colon is
                    // dropped. A line with fewer than three parts throws, and Dictionary.Add
                    // throws on a repeated key.
                    var parts = line.Split(':', StringSplitOptions.None);
                    dictionary.Add(parts[0] + parts[1], parts[2]);
                }

                return dictionary;
            }
        }

        private static String[] ReadResourceResultAsArray(String resourceFile)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceFile))
            using (var reader = new StreamReader(stream))
            {
                String line;
                var list = new List<String>();
                while ((line = reader.ReadLine()) != null)
                {
                    list.Add(line);
                }

                return list.ToArray();
            }
        }

        #endregion
    }

    #endregion
}
