/*
 * Keeps the path of a port file inside a plugin data folder, and writes or deletes that file. Init
 * must run first, because ServerPort and DeleteServerPortFile both use the path it builds.
 */
namespace Zalbevan.AfterEffectsPlugin
{
    using System;
    using System.IO;

    public class ConfigurationManager : IConfigurationManager
    {
        private String _pluginDataDirectoryPath;
        private String _serverPortFile;

        public Int32 ServerPort
        {
            // Write-only: the port is stored as decimal text, so 52341 becomes the file content
            // "52341".
            set
            {
                Tracer.Trace(nameof(this.ServerPort));
                // Write the listening port to a file for the Zalbevan service
                IoHelpers.WriteTextFile(this._serverPortFile, value.ToString());
            }
        }

        public void Init(String pluginDataDirectoryPath)
        {
            this._pluginDataDirectoryPath = pluginDataDirectoryPath;
            this._serverPortFile = Path.Combine(this._pluginDataDirectoryPath, "After_Effects_Agent_Port");
        }

        public void DeleteServerPortFile()
        {
            try
            {
                // A missing file is a no-op, and delete errors are logged and swallowed.
                if (File.Exists(this._serverPortFile))
                {
                    File.Delete(this._serverPortFile);
                    Tracer.Trace($"{nameof(this.DeleteServerPortFile)} - deleted");
                }
            }
            catch (Exception ex)
            {
                Tracer.Error($"{nameof(this.DeleteServerPortFile)} - Error deleting server port file", ex);
            }
        }
    }
}
