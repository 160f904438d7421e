// Stand-in for the Zalbevan software's plug-in API (the host): the base class it loads plug-ins through.
// Only the members the After Effects plug-in calls; the real host is not rebuilt.
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    public enum PluginStatus
    {
        Normal,
        Error,
    }

    public abstract class AdobePlugin
    {
        /// <summary>
        /// As the host does, the plug-in's own AdobeClientApplication subclass is found in the
        /// plug-in's assembly and created.
        /// </summary>
        protected AdobePlugin()
        {
            this.Assembly = this.GetType().Assembly;
            var applicationType = this.Assembly.GetTypes().First(type => !type.IsAbstract && type.IsSubclassOf(typeof(AdobeClientApplication)));
            this.AdobeClientApplication = (AdobeClientApplication)Activator.CreateInstance(applicationType);
        }

        public Assembly Assembly { get; }

        public AdobeClientApplication AdobeClientApplication { get; }

        public ClientApplication ClientApplication => this.AdobeClientApplication;

        public LocalizationEngine Localization { get; } = new LocalizationEngine();

        public virtual void Load()
        {
        }

        public virtual void Unload()
        {
        }

        public virtual void RunCommand(String commandName, String parameter)
        {
        }

        public virtual void ApplyAdjustment(String adjustmentName, String parameter, Int32 diff)
        {
        }

        public virtual PluginActionParameter[] GetActionParameterValues(String actionName) => new PluginActionParameter[0];

        public virtual Boolean InstallAdmin() => true;

        public virtual Boolean UninstallAdmin() => true;

        public Boolean IsRunning() => this.ClientApplication.IsRunning();

        /// <summary>
        /// One folder per plug-in under the user's local application data, named after the plug-in
        /// class without its "Plugin" suffix; created when missing.
        /// </summary>
        public String GetPluginDataDirectory()
        {
            var name = this.GetType().Name;
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Zalbevan", "PluginData", name.EndsWith("Plugin") ? name.Substring(0, name.Length - 6) : name);
            Directory.CreateDirectory(directory);
            return directory;
        }

        protected void OnPluginStatusChanged(PluginStatus status, String message, String supportUrl)
            => Console.WriteLine($"status: {status} {message} {supportUrl}".TrimEnd());
    }
}
