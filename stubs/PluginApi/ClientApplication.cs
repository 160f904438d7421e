// Stand-in for the Zalbevan software's plug-in API (the host): how it sees the client application,
// its installed versions and its running process. Only the members the After Effects plug-in calls.
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;

    public class ClientApplicationChangedEventArgs : EventArgs
    {
    }

    public abstract class ClientApplication : IDisposable
    {
        private const Int32 PollIntervalMs = 1000;

        private readonly Timer pollTimer;

        private Boolean wasRunning;

        private Boolean isActive;

        /// <summary>
        /// The running state is polled; a change raises ApplicationStarted or ApplicationStopped.
        /// </summary>
        protected ClientApplication()
        {
            this.wasRunning = this.IsRunning();
            this.pollTimer = new Timer(this.Poll, null, PollIntervalMs, PollIntervalMs);
        }

        public event EventHandler<ClientApplicationChangedEventArgs> ApplicationStarted;

        public event EventHandler<ClientApplicationChangedEventArgs> ApplicationStopped;

        public Boolean IsRunning()
        {
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    // A process that ends or denies access while it is looked at is not the client.
                    try
                    {
                        if (this.IsProcessNameSupported(process.ProcessName, process.MainModule?.FileName ?? ""))
                        {
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return false;
        }

        public Boolean IsActive() => this.isActive;

        public void Activate()
        {
            Console.WriteLine("activate: bringing After Effects to the front");
            this.isActive = true;
        }

        public void SendKeyboardShortcut(KeyboardShortcut keyboardShortcut) => Console.WriteLine($"keys: {keyboardShortcut}");

        /// <summary>
        /// The host stops watching the application when it lets the plug-in go.
        /// </summary>
        public void Dispose() => this.pollTimer.Dispose();

        protected virtual Boolean IsProcessNameSupported(String processName, String processFilePath) => false;

        private void Poll(Object state)
        {
            var running = this.IsRunning();
            if (running == this.wasRunning)
            {
                return;
            }

            this.wasRunning = running;
            this.isActive = false;
            try
            {
                (running ? this.ApplicationStarted : this.ApplicationStopped)?.Invoke(this, new ClientApplicationChangedEventArgs());
            }
            catch (Exception ex)
            {
                // As the host does, a plug-in's failing handler is traced and the host goes on.
                Tracer.Error("ClientApplication.Poll: a plug-in's handler failed", ex);
            }
        }
    }

    public abstract class AdobeClientApplication : ClientApplication
    {
        /// <summary>
        /// The host knows the plug-in by its service name; the stand-in needs nothing of it.
        /// </summary>
        protected AdobeClientApplication(String pluginName)
        {
        }

        /// <summary>
        /// Every "Adobe After Effects &lt;year&gt;" folder under the folder that ADOBE_APPLICATIONS
        /// names (default /Applications).
        /// </summary>
        public IEnumerable<AdobeProduct> AllInstalledVersions
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("ADOBE_APPLICATIONS") ?? "/Applications";
                return Directory.Exists(root)
                    ? Directory.GetDirectories(root).Where(d => Regex.IsMatch(Path.GetFileName(d), @"^Adobe After Effects \d{4}$")).Select(d => new AdobeProduct(d)).ToArray()
                    : new AdobeProduct[0];
            }
        }

        public AdobeProduct LatestInstalledVersion => this.AllInstalledVersions.OrderBy(product => product.DisplayName).LastOrDefault();
    }

    public class AdobeProduct
    {
        public AdobeProduct(String directory)
        {
            this.InstallDir = directory;
            this.DisplayName = Path.GetFileName(directory);
        }

        public String InstallDir { get; }

        public String InstallationDirectory => this.InstallDir;

        public String ExecutableFilePath => Path.Combine(this.InstallDir, "Support Files", "AfterFX");

        public String DisplayName { get; }
    }
}
