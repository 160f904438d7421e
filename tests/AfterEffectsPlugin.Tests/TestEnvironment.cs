using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Xunit;

// The plug-in reads HOME and ADOBE_APPLICATIONS from the process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalbevan.AfterEffectsPlugin.Tests
{
    /// <summary>
    /// A temporary HOME and ADOBE_APPLICATIONS holding "Adobe After Effects 2024", the console
    /// captured, and the After Effects stand-in started on request.
    /// </summary>
    public sealed class TestEnvironment : IDisposable
    {
        private readonly TextWriter originalOut = Console.Out;
        private readonly TextWriter originalError = Console.Error;
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter writer;
        private static readonly List<AfterEffectsPlugin> Plugins = new List<AfterEffectsPlugin>();

        private readonly List<AfterFx> processes = new List<AfterFx>();

        public TestEnvironment()
        {
            this.Root = Directory.CreateTempSubdirectory("aeplugin").FullName;
            this.Home = Path.Combine(this.Root, "home");
            this.Version = Path.Combine(this.Root, "apps", "Adobe After Effects 2024");
            // On this platform the user's personal folder is HOME/Documents.
            this.Documents = Path.Combine(this.Home, "Documents");
            Directory.CreateDirectory(this.Documents);
            Directory.CreateDirectory(this.Version);
            Environment.SetEnvironmentVariable("HOME", this.Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("ADOBE_APPLICATIONS", Path.Combine(this.Root, "apps"));
            this.DataDirectory = Path.Combine(this.Home, ".local", "share", "Zalbevan", "PluginData", "AfterEffects");
            this.writer = TextWriter.Synchronized(this.output);
            Console.SetOut(this.writer);
            Console.SetError(this.writer);
        }

        public String Root { get; }

        public String Home { get; }

        public String Version { get; }

        public String Documents { get; }

        public String DataDirectory { get; }

        /// <summary>What the plug-in and the host stand-in printed and traced so far, read under the lock
        /// the synchronized writer takes, as other threads write it.</summary>
        public String Output
        {
            get
            {
                lock (this.writer)
                {
                    return this.output.ToString();
                }
            }
        }

        public static AfterEffectsPlugin LoadPlugin()
        {
            var plugin = new AfterEffectsPlugin();
            Plugins.Add(plugin);
            plugin.Load();
            return plugin;
        }

        public String AgentPortFile => Path.Combine(this.DataDirectory, "After_Effects_Agent_Port");

        public String ServicePortFile => Path.Combine(this.DataDirectory, AfterEffectsConstants.CommunicationFilename);

        public AfterFx StartAfterFx(String arguments = "")
        {
            var process = new AfterFx(arguments);
            this.processes.Add(process);
            return process;
        }

        public static void WaitFor(Func<Boolean> condition, String what, Int32 timeoutMs = 8000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // As the host lets each plug-in go, so that none reacts to a later test's After Effects.
            Plugins.ForEach(plugin => plugin.ClientApplication.Dispose());
            Plugins.Clear();
            foreach (var process in this.processes)
            {
                process.Stop();
            }

            Console.SetOut(this.originalOut);
            Console.SetError(this.originalError);

            // A poll already under way may create the plug-in data folder while it is removed.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    Directory.Delete(this.Root, true);
                    return;
                }
                catch (IOException) when (attempt < 5)
                {
                    Thread.Sleep(200);
                }
            }
        }
    }

    /// <summary>
    /// The After Effects stand-in (stubs/AfterFX) as a running process named AfterFX.
    /// </summary>
    public sealed class AfterFx
    {
        private readonly Process process;
        private readonly StringWriter output = new StringWriter();

        public AfterFx(String arguments)
        {
            var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "AfterFX"), arguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            this.process = Process.Start(startInfo);
            this.process.OutputDataReceived += (sender, e) =>
            {
                lock (this.output)
                {
                    this.output.WriteLine(e.Data);
                }
            };
            this.process.BeginOutputReadLine();
            TestEnvironment.WaitFor(() => this.Output.Contains("listening"), "AfterFX to listen");
        }

        public String Output
        {
            get
            {
                lock (this.output)
                {
                    return this.output.ToString();
                }
            }
        }

        public void Type(String line) => this.process.StandardInput.WriteLine(line);

        public void Stop()
        {
            if (!this.process.HasExited)
            {
                this.Type("quit");
                this.process.WaitForExit(5000);
            }
        }
    }
}
