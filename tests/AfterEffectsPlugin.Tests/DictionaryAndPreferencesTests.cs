/*
 * Checks three loaders the plugin relies on. The first is the language dictionary read from a help
 * text file under the version folder. The second is the preferences reader that raises an event
 * per group and per entry. The third is the pair of blacklist and rename maps applied to action
 * parameters. Each test builds its input in memory or in a temporary TestEnvironment and asserts
 * the exact names, groups and device types that come out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Xunit;

namespace Zalbevan.AfterEffectsPlugin.Tests
{
    public class DictionaryAndPreferencesTests
    {
        [Fact]
        public void DictionaryOfTheLanguageIsReadFromTheLatestVersionElseTheEmbeddedEnglishOne()
        {
            using (var environment = new TestEnvironment())
            {
                // The dictionary is looked up under Assets/<language> inside the version folder,
                // so the German file is placed where Load with "de_DE" will find it.
                var directory = Path.Combine(environment.Version, "Assets", "de_DE");
                Directory.CreateDirectory(directory);
                // Builds one tab-separated row. It holds the display name, then a field array
                // whose first column marks the row as a command, column 7 holds the subgroup,
                // column 27 the group and the last column the id. Unset fields join as empty
                // strings, so 31 columns give 32 tab-separated values.
                String Line(String name, Int32 columns, String group, String subgroup, String id)
                {
                    var fields = new String[columns];
                    fields[0] = "COMMAND";
                    fields[7] = subgroup;
                    fields[27] = group;
                    fields[columns - 1] = id;
                    return name + "\t" + String.Join("\t", fields) + "\n";
                }

                // The rows are a comment, two well-formed commands of 31 and 33 columns, a
                // 32-column row, and a row without the COMMAND marker; the assertions below show
                // which of them supply a translation.
                File.WriteAllText(Path.Combine(directory, "help_de_DE.txt"),
                    "# Kommentar\n" + Line("Rückgängig", 31, "Bearbeiten", null, "Undo") + Line("Deckkraft", 33, "Ebene", "TransformTools", "Opacity")
                    + Line("Zu viel", 32, "Ebene", null, "TooMany") + "Nur Text\tKEINBEFEHL\n");

                var dictionary = new DictionaryFile();
                dictionary.Load(environment.Version, "de_DE");
                Assert.Equal(("Rückgängig", "Bearbeiten"), (dictionary.GetDisplayName("Undo"), dictionary.GetGroupName("Undo")));
                // A subgroup is appended after " / " with its words split, so "TransformTools"
                // shows as "Transform Tools".
                Assert.Equal(("Deckkraft", "Ebene / Transform Tools"), (dictionary.GetDisplayName("Opacity"), dictionary.GetGroupName("Opacity")));
                // The 32-column row gives no German entry: the display name is expected to fall
                // back to the id split into words, "TooMany" becoming "Too Many", and the group is
                // empty.
                Assert.Equal(("Too Many", ""), (dictionary.GetDisplayName("TooMany"), dictionary.GetGroupName("TooMany")));

                // There is no fr_FR folder, so the English names come back. Reusing the same
                // instance shows that a second Load replaces the German entries instead of adding
                // to them.
                dictionary.Load(environment.Version, "fr_FR");
                Assert.Equal(("Undo", "Edit"), (dictionary.GetDisplayName("Undo"), dictionary.GetGroupName("Undo")));
                dictionary.Dispose();
            }
        }

        [Fact]
        public void PreferencesReaderHandsOnGroupsAndEntries()
        {
            // The sample covers every reader rule. An entry before any group header is dropped and
            // quotes around names and values are stripped. Only the first '=' splits, and a
            // trailing backslash joins the next line with its indentation trimmed. Lines with an
            // empty name, no '=' or a leading '#' are skipped.
            var text = "# comment\nbefore=\"group\"\n[Group One]\n\"a\" = \"1\"\nb=x=y\nc=first\\\n  second\n  # indented comment\n=no name\nno separator\n[Other]\nd=\"q\"\n";
            var reader = new PreferencesFileReader();
            var seen = new List<String>();
            reader.NewGroup += (sender, e) => seen.Add("[" + e.GroupName + "]");
            reader.NewEntry += (sender, e) => seen.Add($"{e.GroupName}/{e.EntryName}={e.EntryValue}");

            Assert.True(reader.ReadStream(new MemoryStream(Encoding.UTF8.GetBytes(text))));
            Assert.Equal(new[] { "[Group One]", "Group One/a=1", "Group One/b=x=y", "Group One/c=firstsecond", "[Other]", "Other/d=q" }, seen);

            seen.Clear();
            // Handlers run in the order they were added, so the recording one still logs b before
            // this one cancels. The read then stops, ReadStream returns false, and nothing after
            // b, not even [Other], is seen.
            reader.NewEntry += (sender, e) => e.Cancel = e.EntryName == "b";
            Assert.False(reader.ReadStream(new MemoryStream(Encoding.UTF8.GetBytes(text))));
            Assert.Equal(new[] { "[Group One]", "Group One/a=1", "Group One/b=x=y" }, seen);

            // A file that does not exist makes ReadFile return false rather than throw.
            Assert.False(reader.ReadFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
        }

        [Fact]
        public void HiddenGroupsAndRenamedCommandsFollowTheMaps()
        {
            // The blacklist leaves this command visible under "Keyboard Shortcuts###Layer", and
            // the rename map then replaces its display name.
            var shown = new PluginActionParameter("id", "Select Previous Layer", "Keyboard Shortcuts###Layer").ApplyBlacklistMap().ApplyRenameMap();
            Assert.Equal(("Select Layer Above", DeviceType.All), (shown.DisplayName, shown.SupportedDevices));

            // A lower-case group and name are still matched, so the command is hidden with
            // DeviceType.None.
            Assert.Equal(DeviceType.None, new PluginActionParameter("id", "Draft 3D", "keyboard shortcuts###3d view settings").ApplyBlacklistMap().SupportedDevices);
            var hidden = new PluginActionParameter("id", "Select Previous Layer", "Layer / Legacy").ApplyBlacklistMap();
            Assert.Equal(DeviceType.None, hidden.SupportedDevices);

            // With the plain group "Layer" the name stays unchanged, so the maps match on the
            // group as well as on the display name.
            var other = new PluginActionParameter("id", "Select Previous Layer", "Layer").ApplyBlacklistMap().ApplyRenameMap();
            Assert.Equal(("Select Previous Layer", DeviceType.All), (other.DisplayName, other.SupportedDevices));
        }
    }
}
