// Stand-in for the Zalbevan software's plug-in API (the host): action parameters, localisation and
// shared strings. Only the members the After Effects plug-in calls.
namespace Zalbevan
{
    using System;

    [Flags]
    public enum DeviceType
    {
        None = 0,
        All = 1,
    }

    public static class CommonStrings
    {
        public const String SubgroupSeparator = "###";
    }

    public class PluginActionParameter
    {
        public PluginActionParameter(String name, String displayName, String groupName)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.GroupName = groupName;
        }

        public String Name { get; }

        public String DisplayName { get; set; }

        public String GroupName { get; }

        public DeviceType SupportedDevices { get; private set; } = DeviceType.All;

        public void SetSupportedDevices(DeviceType deviceType) => this.SupportedDevices = deviceType;

        /// <summary>
        /// The host would translate the display name; the stand-in shows every name as it is.
        /// </summary>
        public void SetLocalize(Boolean localize)
        {
        }
    }

    /// <summary>
    /// The plug-in ships English only: texts are their own English translation.
    /// </summary>
    public class LocalizationEngine
    {
        public const String DefaultLanguage = "en";

        public Boolean SetCurrentLanguage(String language) => language.EqualsNoCase(DefaultLanguage);

        public String GetString(String text) => text;
    }
}
