/*
 * Covers keyboard-shortcut commands: the list built from the default preset with dictionary names
 * and the blacklist and rename maps, and a user preset that replaces the default. It also covers
 * the key combinations printed when commands and adjustments run, and the menu commands read from
 * the dictionary. Sent keys are observed through the "keys: " lines in the environment output.
 * Adjustments are checked against a ShortcutCommandManager loaded separately with the English
 * dictionary.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Xunit;

using Key = Zalbevan.AfterEffectsPlugin.AfterEffectsConstants.Shortcut.Key;

namespace Zalbevan.AfterEffectsPlugin.Tests
{
    public class ShortcutTests
    {
        [Fact]
        public void ShortcutCommandsComeFromTheDefaultPresetWithDictionaryNamesAndMaps()
        {
            using (var environment = new TestEnvironment())
            {
                var plugin = TestEnvironment.LoadPlugin();
                var commands = plugin.GetActionParameterValues(AfterEffectsConstants.Adjustment.Effect);

                // The default preset yields exactly 46 commands; the assertion below checks that
                // the identifier entries and any OtherShortcuts entries are not among them.
                Assert.Equal(46, commands.Length);
                var redo = commands.Single(command => command.Name == Key.Redo);
                // Command names join the preset group and key, and the group name is "Keyboard
                // Shortcuts###" followed by the dictionary group.
                Assert.Equal(("Redo", "Keyboard Shortcuts###Edit"), (redo.DisplayName, redo.GroupName));
                // The rename map applies here as well.
                Assert.Equal("Select Layer Above", commands.Single(command => command.Name == Key.DecreaseLayerSelection).DisplayName);
                // This command is hidden by the blacklist.
                Assert.Equal(DeviceType.None, commands.Single(command => command.Name == "appMenu4460Sn4470.ToggleDraftMode").SupportedDevices);
                Assert.DoesNotContain(commands, command => command.Name == FileConstants.COMMAND_IDENTIFIER || command.Name == FileConstants.EFFECT_IDENTIFIER || command.Name.StartsWith("OtherShortcuts"));
                plugin.Unload();
            }
        }

        [Fact]
        public void UserPresetReplacesTheDefaultAndKeepsOnlyEntriesWithAKnownKey()
        {
            using (var environment = new TestEnvironment())
            {
                // These files under the test Documents folder make the plugin read Mine.txt
                // instead of the default preset.
                var settings = Path.Combine(environment.Documents, "Library", "Application Support", "Adobe", "UXP", "PluginsStorage", "PHSP", "6", "plugin");
                Directory.CreateDirectory(Path.Combine(settings, "Keyboard Shortcuts"));
                File.WriteAllText(Path.Combine(settings, "com.ZalbevanAeService.UDPInfo.json"), "{}");
                File.WriteAllText(Path.Combine(settings, "UXP Preferences"), "[Translation]\nKeyboardPresetFile=\"Mine.txt\"\n");
                // Copy, Paste and Clear are expected to be missing from the result, so entries
                // whose value does not resolve to a known key are left out.
                File.WriteAllText(Path.Combine(settings, "Keyboard Shortcuts", "Mine.txt"),
                    "[appMenu4452]\n\"Undo\"=\"(100,8,20,PAGE_UP)\"\n\"Cut\"=\"(999,HOME)\"\n\"Redo\"=\"(100,LEFT-BRACKET)\"\n\"Copy\"=\"(100,K)\"\n\"Paste\"=\"Q\"\n\"Clear\"=\"(100,NOSUCHKEY)\"\n");

                var plugin = TestEnvironment.LoadPlugin();

                Assert.Equal(new[] { "appMenu4452.Undo", "appMenu4452.Cut", "appMenu4452.Redo" }, plugin.GetActionParameterValues(AfterEffectsConstants.Adjustment.Effect).Select(command => command.Name));
                // Undo has its own command, yet it still uses the key from the user preset.
                plugin.RunCommand(AfterEffectsConstants.Command.Undo, null);
                plugin.RunCommand(AfterEffectsConstants.Command.KeyboardShortcut, "appMenu4452.Cut");
                Assert.Contains("keys: Control+Alt+Shift+PageUp", environment.Output);
                Assert.Contains("keys: Home", environment.Output);
                plugin.RunCommand(AfterEffectsConstants.Command.KeyboardShortcut, "appMenu4452.Redo");
                // LEFT-BRACKET is printed as BracketLeft.
                Assert.Contains("keys: Control+BracketLeft", environment.Output);
                plugin.Unload();
            }
        }

        [Fact]
        public void ShortcutCommandsPrintTheirKeysAndAMutePressedTwiceIsSentOnce()
        {
            using (var environment = new TestEnvironment())
            {
                var plugin = TestEnvironment.LoadPlugin();

                // Six calls should print four key lines. The unknown entry prints only a not-found
                // message, and the second Mute sends nothing.
                plugin.RunCommand(AfterEffectsConstants.Command.KeyboardShortcut, Key.DecreaseEditPoint);
                plugin.RunCommand(AfterEffectsConstants.Command.Undo, null);
                plugin.RunCommand(AfterEffectsConstants.Command.Redo, null);
                plugin.RunCommand(AfterEffectsConstants.Command.KeyboardShortcut, "appMenu4452.NoSuchEntry");
                plugin.RunCommand(AfterEffectsConstants.Command.KeyboardShortcut, Key.Mute);
                plugin.RunCommand(AfterEffectsConstants.Command.KeyboardShortcut, Key.Mute);

                // Trim removes any carriage return or trailing space that '.*' captures.
                var keys = Regex.Matches(environment.Output, "keys: (.*)").Select(match => match.Groups[1].Value.Trim());
                Assert.Equal(new[] { "Control+PageUp", "Control+Backspace", "Control+Shift+Backspace", "Control+Alt+NumPad7" }, keys);
                Assert.Contains("appMenu4452.NoSuchEntry is not found", environment.Output);
                plugin.Unload();
            }
        }

        [Fact]
        public void AdjustmentsSendTheDecreaseKeysForANegativeDiffAndTheIncreaseKeysForAPositiveOne()
        {
            // Each adjustment is paired with the preset keys it should press when turned down and
            // when turned up.
            var pairs = new[]
            {
                (AfterEffectsConstants.Adjustment.LayerSelection, Key.DecreaseLayerSelection, Key.IncreaseLayerSelection),
                (AfterEffectsConstants.Adjustment.LayerOrder, Key.DecreaseLayerOrder, Key.IncreaseLayerOrder),
                (AfterEffectsConstants.Adjustment.Opacity, Key.DecreaseOpacity, Key.IncreaseOpacity),
                (AfterEffectsConstants.Adjustment.TimelineZoom, Key.DecreaseTimelineZoom, Key.IncreaseTimelineZoom),
                (AfterEffectsConstants.Adjustment.CompositionZoom, Key.DecreaseCompositionZoom, Key.IncreaseCompositionZoom),
                (AfterEffectsConstants.Adjustment.NudgeHorizontal, Key.DecreaseNudgeHorizontal, Key.IncreaseNudgeHorizontal),
                (AfterEffectsConstants.Adjustment.NudgeVertical, Key.DecreaseNudgeVertical, Key.IncreaseNudgeVertical),
                (AfterEffectsConstants.Adjustment.Rotation, Key.DecreaseRotation, Key.IncreaseRotation),
                (AfterEffectsConstants.Adjustment.Scale, Key.DecreaseScale, Key.IncreaseScale),
                (AfterEffectsConstants.Adjustment.BlendingMode, Key.DecreaseBlendingMode, Key.IncreaseBlendingMode),
                (AfterEffectsConstants.Adjustment.LayerInPoint, Key.DecreaseLayerInPoint, Key.IncreaseLayerInPoint),
                (AfterEffectsConstants.Adjustment.LayerOutPoint, Key.DecreaseLayerOutPoint, Key.IncreaseLayerOutPoint),
                (AfterEffectsConstants.Adjustment.TenFrames, Key.DecreaseTenFrames, Key.IncreaseTenFrames),
                (AfterEffectsConstants.Adjustment.EditPoint, Key.DecreaseEditPoint, Key.IncreaseEditPoint),
                (AfterEffectsConstants.Adjustment.BrushSize, Key.DecreaseBrushSize, Key.IncreaseBrushSize),
                (AfterEffectsConstants.Adjustment.Resolution, Key.DecreaseResolution, Key.IncreaseResolution),
                (AfterEffectsConstants.Adjustment.OutputModuleVersion, Key.DecreaseOutputModuleVersion, Key.IncreaseOutputModuleVersion),
                (AfterEffectsConstants.Adjustment.OutputModule, Key.DecreaseOutputModule, Key.IncreaseOutputModule),
            };

            using (var environment = new TestEnvironment())
            {
                var plugin = TestEnvironment.LoadPlugin();
                var dictionary = new DictionaryFile();
                dictionary.Load(environment.Version, AfterEffectsUtils.AdobeLanguageIdentifiers.En);
                // A separate manager loaded with the English dictionary supplies the expected
                // combination for each key without going through the plugin.
                var shortcuts = new ShortcutCommandManager(null);
                shortcuts.Load(dictionary);

                var expected = new System.Collections.Generic.List<String>();
                foreach (var (adjustment, decrease, increase) in pairs)
                {
                    // A negative diff presses the decrease keys once and a positive one the
                    // increase keys once. Each pair adds exactly two lines, so a diff of -2 does
                    // not repeat the keys.
                    plugin.ApplyAdjustment(adjustment, null, -2);
                    plugin.ApplyAdjustment(adjustment, null, 1);
                    // A single & makes both lookups run, so both out variables are definitely
                    // assigned before they are used.
                    Assert.True(shortcuts.TryGetKeyboardShortcut(decrease, out var decreaseKeys) & shortcuts.TryGetKeyboardShortcut(increase, out var increaseKeys));
                    expected.Add(decreaseKeys.ToString());
                    expected.Add(increaseKeys.ToString());
                }

                Assert.Equal(expected, Regex.Matches(environment.Output, "keys: (.*)").Select(match => match.Groups[1].Value.Trim()));
                // 36 distinct strings for 18 pairs show that no two of these keys share a
                // combination, so a swapped mapping cannot pass by coincidence.
                Assert.Equal(36, expected.Distinct().Count());
                plugin.Unload();
            }
        }

        [Fact]
        public void MenuCommandsComeFromTheDictionaryWithItsNamesAndGroups()
        {
            using (var environment = new TestEnvironment())
            {
                var plugin = TestEnvironment.LoadPlugin();
                var commands = plugin.GetActionParameterValues(AfterEffectsConstants.Adjustment.EffectMenuCommand);

                // The dictionary gives 59 menu commands, each named by its numeric identifier.
                Assert.Equal(59, commands.Length);
                var solid = commands.Single(command => command.Name == "2038");
                Assert.Equal(("Solid", "Layer / New"), (solid.DisplayName, solid.GroupName));
                Assert.Equal("New Comp", commands.Single(command => command.Name == "2000").DisplayName);
                // This command is hidden by the blacklist.
                Assert.Equal(DeviceType.None, commands.Single(command => command.Name == "4000").SupportedDevices);
                plugin.Unload();
            }
        }
    }
}
