using System;
using System.IO;
using System.Linq;

using Xunit;

using Zalbevan.Devices.Zalbevan2Devices;

namespace Zalbevan.AfterEffectsPlugin.Tests
{
    public class ApplicationTests
    {
        [Fact]
        public void StartingAndEndingAfterEffectsStartsAndStopsTheListener()
        {
            using (var environment = new TestEnvironment())
            {
                var plugin = TestEnvironment.LoadPlugin();
                Assert.False(File.Exists(environment.AgentPortFile));

                var afterFx = environment.StartAfterFx();
                TestEnvironment.WaitFor(() => File.Exists(environment.AgentPortFile), "the listener's port file");
                TestEnvironment.WaitFor(() => afterFx.Output.Contains("plug-in connected"), "the link");
                afterFx.Stop();
                // Stopping the process must make the plug-in delete the port file again.
                TestEnvironment.WaitFor(() => !File.Exists(environment.AgentPortFile), "the port file to go");
                plugin.Unload();
            }
        }

        private class ProcessNames : AfterEffectsApplication
        {
            /// <summary>
            /// The second argument is a path built from the name; between cases only the name
            /// changes.
            /// </summary>
            public Boolean Supported(String name) => this.IsProcessNameSupported(name, "/opt/" + name);
        }

        [Fact]
        public void OnlyAfterFxWithUpToFourDigitsIsTakenForAfterEffects()
        {
            var names = new ProcessNames();
            // AfterFX alone and AfterFX with four digits pass; five digits, lower case, a space
            // with a suffix, or another name all fail.
            Assert.True(names.Supported("AfterFX") && names.Supported("AfterFX2024"));
            Assert.False(names.Supported("AfterFX20245") || names.Supported("afterfx") || names.Supported("AfterFX Helper") || names.Supported("Host"));
        }

        [Fact]
        public void StatusIsAnErrorOnlyWhileAfterEffectsRunsWithoutThePanel()
        {
            using (var environment = new TestEnvironment())
            {
                environment.StartAfterFx();
                // One load and unload is enough for the status to be written.
                TestEnvironment.LoadPlugin().Unload();
                Assert.Contains("status: Error " + AfterEffectsConstants.Plugin.PanelInstallationError + " " + AfterEffectsConstants.Plugin.SupportUrl, environment.Output);

                // An empty file with the panel's name is enough for the panel to count as
                // installed.
                Directory.CreateDirectory(Path.Combine(environment.Version, "Plug-ins"));
                File.WriteAllText(Path.Combine(environment.Version, "Plug-ins", AfterEffectsConstants.PanelFilename), "");
                // Searching from the first status written after this offset skips the status the
                // first plug-in logged.
                var before = environment.Output.Length;
                TestEnvironment.LoadPlugin().Unload();
                // The first plug-in's listener may still log its stop after this point.
                Assert.StartsWith("status: Normal", environment.Output.Substring(environment.Output.IndexOf("status:", before, StringComparison.Ordinal)));
            }
        }

        [Fact]
        public void PanelIsInstalledIntoEveryVersionAndUninstalledFromEach()
        {
            using (var environment = new TestEnvironment())
            {
                var older = Path.Combine(environment.Root, "apps", "Adobe After Effects 2023");
                Directory.CreateDirectory(older);
                var plugin = TestEnvironment.LoadPlugin();
                // One expected panel path per version: the environment's own folder and the older
                // one.
                var panelFiles = new[] { environment.Version, older }.Select(version => Path.Combine(version, "Plug-ins", AfterEffectsConstants.PanelFilename)).ToArray();

                Assert.True(plugin.InstallAdmin());
                Assert.All(panelFiles, file => Assert.True(File.Exists(file)));
                Assert.True(plugin.UninstallAdmin());
                Assert.All(panelFiles, file => Assert.False(File.Exists(file)));
                plugin.Unload();
            }
        }

        [Fact]
        public void InstallStopsAtTheFirstVersionThatCannotTakeThePanel()
        {
            using (var environment = new TestEnvironment())
            {
                foreach (var year in new[] { 2022, 2023 })
                {
                    Directory.CreateDirectory(Path.Combine(environment.Root, "apps", $"Adobe After Effects {year}"));
                }

                var plugin = TestEnvironment.LoadPlugin();
                var versions = plugin.AdobeClientApplication.AllInstalledVersions.Select(version => version.InstallDir).ToArray();
                // A file named Plug-ins where the folder should be makes the second version fail.
                File.WriteAllText(Path.Combine(versions[1], "Plug-ins"), "a file, not a folder");

                Assert.False(plugin.InstallAdmin());
                // The first version still got its panel and the third was never touched, so
                // install goes through the versions in list order and stops at the failure.
                Assert.True(File.Exists(Path.Combine(versions[0], "Plug-ins", AfterEffectsConstants.PanelFilename)));
                Assert.False(Directory.Exists(Path.Combine(versions[2], "Plug-ins")));
                plugin.Unload();
            }
        }

        [Fact]
        public void PresetsOfTheLatestVersionAndTheUserAreListedAndAppliedByTheirPath()
        {
            using (var environment = new TestEnvironment())
            {
                var applicationPresets = Path.Combine(environment.Version, "Presets");
                var userPresets = Path.Combine(environment.Documents, "Zalbevan", " After Effects 2024", "User Presets");
                // Root.erdkp sits directly in the presets root, and the expected list below leaves
                // it out.
                foreach (var file in new[] { Path.Combine(applicationPresets, "Text", "Fades", "Fade In.erdkp"), Path.Combine(applicationPresets, "Root.erdkp"), Path.Combine(userPresets, "Mine", "Bounce.erdkp"), Path.Combine(applicationPresets, "Text", "Blur.erdkp") })
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, "");
                }

                // Folders enough that the scan started on connect is still under way when the list is asked for.
                for (var i = 0; i < 2000; i++)
                {
                    Directory.CreateDirectory(Path.Combine(applicationPresets, "Empty", i.ToString()));
                }

                var afterFx = environment.StartAfterFx();
                var plugin = TestEnvironment.LoadPlugin();
                TestEnvironment.WaitFor(() => environment.Output.Contains("Loading presets"), "the preset scan");
                var presets = plugin.GetActionParameterValues(AfterEffectsConstants.Adjustment.Preset);

                // Expected order is Blur before Fade In, then the user preset; each group name
                // joins the folder name, ### and the subfolder with forward slashes.
                Assert.Equal(new[] { ("Blur", "Presets###Text"), ("Fade In", "Presets###Text/Fades"), ("Bounce", "User Presets###Mine") }, presets.Select(preset => (preset.DisplayName, preset.GroupName)));
                // presets[1] is Fade In; passing its Name back runs the preset, and the script
                // must carry its full path with forward slashes.
                plugin.RunCommand(AfterEffectsConstants.Command.Preset, presets[1].Name);
                TestEnvironment.WaitFor(() => afterFx.Output.Contains($"applyPreset(new File(\"{applicationPresets}/Text/Fades/Fade In.erdkp\"))"), "the preset script");
                plugin.Unload();
            }
        }

        [Fact]
        public void CameraToolDrawsItsImageAndOrbitsAndZooms()
        {
            using (var environment = new TestEnvironment())
            {
                var tool = new WheelToolCamera();
                tool.Start();
                // A drag of 5 across and 3 down, then two encoder clicks back.
                tool.HandleTouchEvent(new DeviceTouchEvent(DeviceTouchEventType.TouchDrag, 5, 3));
                tool.HandleEncoderEvent(new DeviceEncoderEvent(-2));

                Assert.Matches("drew the Camera image \\([1-9][0-9]* bytes\\)", environment.Output);
                // The horizontal delta comes through as 5, the vertical one negated as -3, and the
                // clicks as -2; the stub prints each as the tool id, the action and the value.
                Assert.Contains("WHEEL_CAMERA_ORBIT 5\nAE_Tool_Camera: WHEEL_CAMERA_ORBIT_VERTICAL -3\nAE_Tool_Camera: WHEEL_CAMERA_ZOOM -2\n", environment.Output);
            }
        }

        [Fact]
        public void AnAdjustmentActivatesARunningAfterEffectsThatIsNotActive()
        {
            using (var environment = new TestEnvironment())
            {
                var plugin = TestEnvironment.LoadPlugin();
                plugin.ApplyAdjustment(AfterEffectsConstants.Adjustment.Opacity, null, 1);
                // With no After Effects process running, an adjustment activates nothing.
                Assert.DoesNotContain("activate:", environment.Output);

                environment.StartAfterFx();
                plugin.ApplyAdjustment(AfterEffectsConstants.Adjustment.Opacity, null, 1);
                plugin.ApplyAdjustment(AfterEffectsConstants.Adjustment.Opacity, null, 1);
                // Two adjustments while it runs give exactly one activation: splitting at the
                // marker and skipping the first piece counts how often it appears.
                Assert.Single(environment.Output.Split("activate:").Skip(1));
                plugin.Unload();
            }
        }

        [Fact]
        public void SettingsFolderIsTheNewestHoldingThePluginsFileAndItsOnlyPreferencesFile()
        {
            using (var environment = new TestEnvironment())
            {
                var root = Path.Combine(environment.Documents, "Library", "Application Support", "Adobe", "UXP", "PluginsStorage", "PHSP", "6");
                // Null while the storage root does not exist.
                Assert.Null(AfterEffectsHelpers.GetSettingsDirectory());
                var folders = new[] { "old", "new", "other" }.Select(name => Directory.CreateDirectory(Path.Combine(root, name)).FullName).ToArray();
                File.WriteAllText(Path.Combine(folders[0], "a.ZalbevanAeService.UDPInfo.json"), "");
                File.WriteAllText(Path.Combine(folders[1], "b.ZalbevanAeService.UDPInfo.json"), "");
                File.WriteAllText(Path.Combine(folders[2], "c.OtherPlugin.UDPInfo.json"), "");
                for (var i = 0; i < folders.Length; i++)
                {
                    // The times grow with the index, so "other" is the newest; but it holds no
                    // service info file, and "new" is newer than "old".
                    Directory.SetLastWriteTime(folders[i], DateTime.Now.AddHours(i));
                }

                Assert.Equal(folders[1], AfterEffectsHelpers.GetSettingsDirectory());
                // Null while the chosen folder holds no preferences file.
                Assert.Null(AfterEffectsHelpers.GetPreferencesFilePath());
                File.WriteAllText(Path.Combine(folders[1], "UXP One"), "");
                // With exactly one such file, its path is returned.
                Assert.Equal(Path.Combine(folders[1], "UXP One"), AfterEffectsHelpers.GetPreferencesFilePath());
                File.WriteAllText(Path.Combine(folders[1], "UXP Two"), "");
                // Sets back the folder time that adding a file may have moved; with two
                // preferences files the result is null.
                Directory.SetLastWriteTime(folders[1], DateTime.Now.AddHours(1));
                Assert.Null(AfterEffectsHelpers.GetPreferencesFilePath());
            }
        }
    }
}
