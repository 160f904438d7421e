/*
 * Builds the plugin's list of shortcut commands and a name-to-shortcut table from the host
 * application's keyboard shortcut preset file. Load clears both, locates the preset file through
 * the preferences file and the settings folder, and passes it to LoadPreferencesFile. That method
 * attaches group and entry handlers to a PreferencesFileReader, and falls back to an embedded
 * default file when the user file is missing or unreadable. Each entry value is parsed by the same
 * regular expression twice: ConvertToKey decides whether the entry is kept, and ConvertToShortcut
 * builds the stored KeyboardShortcut. TryGetKeyboardShortcut later finds shortcuts by the
 * composite group-and-entry name that also names each PluginActionParameter.
 */
namespace Zalbevan.AfterEffectsPlugin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;

    public class ShortcutCommandManager : IShortcutCommandManager
    {
        private readonly IConfigurationManager _configurationManager;
        /// <summary>
        /// Starts as an empty array and is only ever replaced by arrays built from a list, so
        /// readers never get null from this class.
        /// </summary>
        public PluginActionParameter[] ShortcutCommands { get; private set; } = new PluginActionParameter[0];

        /// <summary>
        /// Keyed by the same composite group-and-entry name given to each PluginActionParameter;
        /// filled only by the NewEntry handler and cleared at the start of Load.
        /// </summary>
        private readonly DictionaryNoCase<KeyboardShortcut> _keyboardShortcuts = new DictionaryNoCase<KeyboardShortcut>();

        public ShortcutCommandManager(IConfigurationManager configurationManager)
            => this._configurationManager = configurationManager;

        /// <summary>
        /// Any exception from finding or reading the file is traced and swallowed. Both collections
        /// are reset first, but ShortcutCommands is only replaced at the end of
        /// LoadPreferencesFile, so after a throw it can stay empty while _keyboardShortcuts already
        /// holds some entries.
        /// </summary>
        public void Load(IDictionaryFile dictionaryFile)
        {
            try
            {
                // Resetting both first keeps a repeated Load from merging shortcuts from an
                // earlier preset with the new one.
                this._keyboardShortcuts.Clear();
                this.ShortcutCommands = new PluginActionParameter[0];

                String preferencesFilename = this.FindPreferencesFile();
                // A null filename is accepted here; LoadPreferencesFile then goes straight to the
                // embedded default resource.
                this.LoadPreferencesFile(preferencesFilename, dictionaryFile);

                Tracer.Trace($"{this._keyboardShortcuts.Count} keyboard shortcuts and {this.ShortcutCommands.Length} shortcut commands");
            }
            catch (Exception ex)
            {
                Tracer.Error("ShortcutCommandManager.Load:", ex);
            }
        }

        /// <summary>
        /// The name must be the composite form built in LoadPreferencesFile, which is the name of a
        /// PluginActionParameter in ShortcutCommands. A miss is logged as a warning and returns
        /// false, leaving keyboardShortcut as TryGetValueSafe set it.
        /// </summary>
        public Boolean TryGetKeyboardShortcut(String shortcutName, out KeyboardShortcut keyboardShortcut)
        {
            if (this._keyboardShortcuts.TryGetValueSafe(shortcutName, out keyboardShortcut))
            {
                return true;
            }
            Tracer.Warning($"ShortcutCommandManager.TryGetKeyboardShortcut:  Shortcut {shortcutName} is not found in the commands");
            return false;
        }

        /// <summary>
        /// Returns the full path of the active keyboard preset file, or null when the settings
        /// folder is unknown, the preset file does not exist, or any step throws.
        /// </summary>
        private String FindPreferencesFile()
        {
            try
            {
                // With no preferences file the default preset name is used directly; otherwise the
                // default is also passed as the fallback of the entry lookup.
                var preferencesFilePath = AfterEffectsHelpers.GetPreferencesFilePath();

                // Check for user-customized keyboard shortcut filename
                var keyboardPresetName = preferencesFilePath != null
                    ? PreferencesFileReader.GetEntryValue(
                        preferencesFilePath,
                        FileConstants.PREF_KEY_TRANSLATION_GROUP,
                        FileConstants.PREF_KEY_PRES_SET_REF_FILE,
                        FileConstants.DEFAULT_KEYBOARD_PRESET_NAME)
                    : FileConstants.DEFAULT_KEYBOARD_PRESET_NAME;

                Tracer.Trace($"ShortcutCommandManager.FindPreferencesFile: Keyboard shortcut preset '{keyboardPresetName}'");

                var settingsDir = AfterEffectsHelpers.GetSettingsDirectory();
                if (settingsDir != null)
                {
                    // The preset file is looked for in the keyboard preference subfolder of the
                    // settings directory, under the preset name read above.
                    var filePath = Path.Combine(settingsDir, FileConstants.KEYBOARD_PREF_DIRECTORY, keyboardPresetName);
                    Tracer.Trace($"ShortcutCommandManager.FindPreferencesFile: Keyboard shortcut preset file '{filePath}'");
                    // Only an existing file is returned; a computed but missing path falls through
                    // to the warning and null.
                    if (File.Exists(filePath))
                    {
                        return filePath;
                    }
                }

                Tracer.Warning($"ShortcutCommandManager.FindPreferencesFile: Failed to determine the keyboard shortcut settings file");
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"ShortcutCommandManager.FindPreferencesFile: Failed to determine the keyboard shortcut settings file");
            }

            return null;
        }

        /// <summary>
        /// Reads shortcut entries through event handlers and publishes them into ShortcutCommands
        /// and _keyboardShortcuts. The user file is tried first; if its name is null or empty, or
        /// ReadFile returns false, the same reader and handlers are run over the embedded default
        /// resource instead.
        /// </summary>
        private void LoadPreferencesFile(String preferencesFilename, IDictionaryFile dictionaryFile)
        {
            // Filled by the NewEntry handler and copied into ShortcutCommands only after reading
            // finishes.
            List<PluginActionParameter> actionParameters = new List<PluginActionParameter>();
            PreferencesFileReader preferencesFileReader = new PreferencesFileReader();
            // Shared by both handlers: NewGroup sets it for each group and NewEntry reads it, so
            // entries that come before the first group, or inside a group given the empty name,
            // are ignored.
            String groupName = "";

            // Register the events first (before reading the file)
            preferencesFileReader.NewGroup += delegate (Object sender, PreferencesFileReader.NewGroupEventArgs args)
            {
                // The three groups matched by IsOtherShortcutsGroup get an empty name and so are
                // skipped. Every other group gets the OTHER_SHORTCUTS_GROUP_NAME prefix, the
                // subgroup separator and its GetGroupName display name; because of the prefix the
                // result is never empty, so entries of groups GetGroupName does not know are still
                // kept.
                groupName = ShortcutCommandManager.IsOtherShortcutsGroup(args.GroupName) ? "" : $"{FileConstants.OTHER_SHORTCUTS_GROUP_NAME}{CommonStrings.SubgroupSeparator}{this.GetGroupName(args.GroupName)}";
            };

            preferencesFileReader.NewEntry += (Object sender, PreferencesFileReader.NewEntryEventArgs args) =>
            {
                if (String.IsNullOrEmpty(groupName))
                {
                    return;
                }

                var commandName = dictionaryFile.GetDisplayName(args.EntryName);

                // An entry whose value does not parse to a known virtual key is dropped here. When
                // ConvertToKey succeeds, ConvertToShortcut resolves the same last token to the
                // same virtual key code.
                var keyboardKey = this.ConvertToKey(args.EntryValue);
                if (keyboardKey == null)
                {
                    return;
                }
                var keyboardShortcut = this.ConvertToShortcut(args.EntryValue);

                // The composite key joins the raw group identifier and raw entry name, not the
                // display names, so it stays stable whatever GetDisplayName returns.
                String entryName = $"{args.GroupName}{FileConstants.ENTRY_FIELD_SEPARATOR}{args.EntryName}";

                var excludedEntryNames = new List<String>()
                {
                    FileConstants.COMMAND_IDENTIFIER,
                    FileConstants.EFFECT_IDENTIFIER
                };

                // An entry whose composite name equals one of the two constants is traced and
                // dropped before anything is stored, so it gets neither a parameter nor a
                // shortcut.
                if (excludedEntryNames.Contains(entryName))
                {
                    Tracer.Trace($"ShortcutCommandManager.LoadPreferencesFile: Not adding ShortCutCommandParameter for {commandName}");
                    return;
                }

                // The parameter's name is the same composite key stored in _keyboardShortcuts,
                // which is what lets TryGetKeyboardShortcut find this command's shortcut later.
                var parameter = new PluginActionParameter(entryName, commandName, groupName).ApplyBlacklistMap().ApplyRenameMap();
                actionParameters.Add(parameter);
                this._keyboardShortcuts[entryName] = keyboardShortcut;
            };

            // The handlers are attached above because the reader raises its events while ReadFile
            // runs; attaching them afterwards would leave both collections empty.
            if (!String.IsNullOrEmpty(preferencesFilename))
            {
                Tracer.Trace($"ShortcutCommandManager.LoadPreferencesFile: Read '{preferencesFilename}'");

                if (preferencesFileReader.ReadFile(preferencesFilename))
                {
                    // A successful read of the user file skips the default resource entirely.
                    this.ShortcutCommands = actionParameters.ToArray();
                    return;
                }
            }

            // Read the shortcut settings from the default file as backup
            Tracer.Warning($"ShortcutCommandManager.LoadPreferencesFile: Unable to read user-defined preference file, use default instead");

            // The using block disposes the resource stream, and the handlers still attached above
            // process its entries exactly as they do for the user file.
            using (var actions = Assembly.GetExecutingAssembly().GetManifestResourceStream(FileConstants.DEFAULT_PREFERENCES_FILE))
            {
                if (actions != null)
                {
                    preferencesFileReader.ReadStream(actions);
                }
                else
                {
                    Tracer.Warning($"ShortcutCommandManager.LoadPreferencesFile: Unable to read the default preference file, no shortcuts available");
                }
            }

            // Assigned whether or not the default resource was found, so ShortcutCommands may end
            // up an empty array but not null.
            this.ShortcutCommands = actionParameters.ToArray();
        }

        /// <summary>
        /// Parses an entry value into a KeyboardKey: inside parentheses every token but the last is
        /// a modifier code and the last is the key name. A list that splits into 100, 20 and
        /// PAGE_UP gives Control | Shift with PageUp. Returns null when nothing matches, when the
        /// parentheses are empty, or when the key name is not in ConvertStringToVirtualKeyCode.
        /// </summary>
        private KeyboardKey ConvertToKey(String shortcutString)
        {
            // Matches either a parenthesised, comma-separated list of tokens (word characters and
            // "-", as in LEFT-BRACKET) or any single character, and only the first match in the
            // string is used.
            var match = Regex.Match(shortcutString, @"((\(([\w,-]*)\))|(.))");

            // An empty value makes the match fail, since the single-character alternative needs at
            // least one character.
            if (!match.Success || match.Groups.Count < 2)
            {
                Tracer.Warning($"ShortcutCommandManager.ConvertToKey: Match failed for {shortcutString}");
                return null;
            }

            // After a parenthesised match group 4 is empty, and after a single-character match
            // group 3 is empty, so at most one pass gets past the length check and that pass
            // always returns.
            for (var index = 3; index < match.Groups.Count; index++)
            {
                // Group 3 holds the key list inside the parentheses and group 4 a lone character;
                // groups 1 and 2 would keep the parentheses, so the loop starts at 3.
                var keyList = match.Groups[index].Value;

                if (keyList.Length == 0)
                {
                    continue;
                }

                // A key code between parentheses contains a comma which is not
                // part of the expression to split
                var stringsArray = keyList.SplitCsv(',');
                var modifierKey = ModifierKey.None;
                // Every token except the last is OR-ed in as a modifier; unknown codes add nothing
                // but a warning, and a one-token list has no modifiers.
                for (var i = 0; i < stringsArray.Length - 1; i += 1)
                {
                    modifierKey |= ShortcutCommandManager.ConvertStringToModifierKey(stringsArray[i]);
                }
                // A token such as x that names a plain character has no entry in the key-code
                // table, so it gives 0 here and the method returns null.
                var vKeyCode = ShortcutCommandManager.ConvertStringToVirtualKeyCode(stringsArray[stringsArray.Length - 1]);
                // Check if user has wrongly mapped a command and if that causes a failed conversion - if so skip it
                if (vKeyCode == 0)
                {
                    return null;
                }
                return new KeyboardKey(vKeyCode, modifierKey);
            }

            return null;
        }

        /// <summary>
        /// Maps the preset file's group identifiers to display names with a chain of EqualsNoCase
        /// comparisons; two identifiers both map to File. Any other identifier is logged and gives
        /// the empty string, which the NewGroup handler still prefixes.
        /// </summary>
        public String GetGroupName(String groupName)
        {
            if (groupName.EqualsNoCase("appMenu4453")) { return "Layer"; }

            if (groupName.EqualsNoCase("appMenu4455")) { return "Effect"; }

            if (groupName.EqualsNoCase("appMenu4461")) { return "View"; }

            if (groupName.EqualsNoCase("appMenu4462")) { return "Window"; }

            if (groupName.EqualsNoCase("appMenu4457")) { return "Animation"; }

            if (groupName.EqualsNoCase("appMenu4456")) { return "Animation & Keyframe Assist"; }

            if (groupName.EqualsNoCase("appMenu4459")) { return "Expression Editor"; }

            if (groupName.EqualsNoCase("appMenu4460")) { return "3D View"; }

            if (groupName.EqualsNoCase("appMenu4454")) { return "Composition"; }

            if (groupName.EqualsNoCase("appMenu4460Sn4470")) { return "3D View Settings"; }

            if (groupName.EqualsNoCase("appMenu4458")) { return "GUI"; }

            if (groupName.EqualsNoCase("appMenu4452")) { return "Edit"; }

            if (groupName.EqualsNoCase("appMenu4463")) { return "Workspace"; }

            if (groupName.EqualsNoCase("appMenu4653")) { return "Text"; }

            if (groupName.EqualsNoCase("appMenu4504")) { return "Paragraph"; }

            if (groupName.EqualsNoCase("appMenu4646Sn6161")) { return "Essential Graphics"; }

            if (groupName.EqualsNoCase("appMenu4451")) { return "File"; }

            if (groupName.EqualsNoCase("appMenu4451Sn5750")) { return "File"; }

            if (groupName.EqualsNoCase("appMenu4450Sn5738")) { return "After Effects"; }

            if (groupName.EqualsNoCase("appMenu4519")) { return "Project"; }

            if (groupName.EqualsNoCase("appMenu4490")) { return "Others"; }

            Tracer.Warning($"ShortcutCommandManager.GetGroupName() received an unknown groupName {groupName}");
            return "";
        }

        /// <summary>
        /// Same parse as ConvertToKey, but when the last token is not a virtual key name it falls
        /// back to ConvertStringToChar and builds a character shortcut. For example, (100,A) has no
        /// virtual key for A, so it yields Control with the character a.
        /// </summary>
        private KeyboardShortcut ConvertToShortcut(String shortcutString)
        {
            var match = Regex.Match(shortcutString, @"((\(([\w,-]*)\))|(.))");

            if (!match.Success || match.Groups.Count < 2)
            {
                Tracer.Warning($"ShortcutCommandManager.ConvertToShortcut: Match failed for {shortcutString}");
                return null;
            }

            for (var index = 3; index < match.Groups.Count; index++)
            {
                var keyList = match.Groups[index].Value;

                if (keyList.Length == 0)
                {
                    continue;
                }

                // A key code between parentheses contains a comma which is not
                // part of the expression to split
                var stringsArray = keyList.SplitCsv(',');

                var modifierKey = ModifierKey.None;
                for (var i = 0; i < stringsArray.Length - 1; i += 1)
                {
                    modifierKey |= ShortcutCommandManager.ConvertStringToModifierKey(stringsArray[i]);
                }

                var keyString = stringsArray[stringsArray.Length - 1];

                var virtualKeyCode = ShortcutCommandManager.ConvertStringToVirtualKeyCode(keyString);
                // The virtual-key table is checked first; the character path is only reached when
                // the key code is 0.
                if (virtualKeyCode != 0)
                {
                    return new KeyboardShortcut(virtualKeyCode, modifierKey);
                }

                var character = ShortcutCommandManager.ConvertStringToChar(keyString);
                if (character != 0)
                {
                    return new KeyboardShortcut(character, modifierKey);
                }

                // Neither table recognised the token, so no shortcut is produced.
                return null;
            }

            return null;
        }

        /// <summary>
        /// Maps numeric modifier codes from the preset file to ModifierKey flags; two codes both
        /// give Alt. Anything else gives None with a warning, so it adds nothing to the OR in the
        /// callers.
        /// </summary>
        private static ModifierKey ConvertStringToModifierKey(String s)
        {
            switch (s.ToLower())
            {
                case "100":
                    return ModifierKey.Control;

                case "4":
                case "8":
                    return ModifierKey.Alt;

                case "20":
                    return ModifierKey.Shift;

                default:
                    Tracer.Warning($"ShortcutCommandManager.Convert: Unknown modifier key '{s}'");
                    return ModifierKey.None;
            }
        }

        /// <summary>
        /// True for the three groups whose entries LoadPreferencesFile skips by giving them an
        /// empty group name.
        /// </summary>
        internal static Boolean IsOtherShortcutsGroup(String groupName) => groupName.EqualsNoCase(FileConstants.KEYBOARD_OTHER_SHORTCUTS_GROUP_NAME) || groupName.EqualsNoCase(FileConstants.KEYBOARD_NATIVE_GROUP_NAME) || groupName.EqualsNoCase(FileConstants.KEYBOARD_KEY_STROKE_TEXT_GROUP);

        /// <summary>
        /// The first matching name in this chain wins, and several names share one code, such as
        /// BACKQUOTE and GRAVE both giving Tilde, or K_5 and eq5 both giving NumPad5. An unmatched
        /// name returns the cast value 0, which both parsers treat as no key.
        /// </summary>
        internal static VirtualKeyCode ConvertStringToVirtualKeyCode(String s)
        {
            if (s.EqualsNoCase("BACKQUOTE")) return VirtualKeyCode.Tilde;
            if (s.EqualsNoCase("COMMA")) return VirtualKeyCode.Comma;
            if (s.EqualsNoCase("DELETE")) return VirtualKeyCode.Delete;
            if (s.EqualsNoCase("DOWNARROW")) return VirtualKeyCode.Down;
            if (s.EqualsNoCase("END")) return VirtualKeyCode.End;
            if (s.EqualsNoCase("ENTER")) return VirtualKeyCode.Enter;
            if (s.EqualsNoCase("ESCAPE")) return VirtualKeyCode.Escape;
            if (s.EqualsNoCase("eq5")) return VirtualKeyCode.NumPad5;
            if (s.EqualsNoCase("eqA")) return VirtualKeyCode.NumPadA;
            if (s.EqualsNoCase("eqD")) return VirtualKeyCode.NumPadD;
            if (s.EqualsNoCase("GRAVE")) return VirtualKeyCode.Tilde;
            if (s.EqualsNoCase("HOME")) return VirtualKeyCode.Home;
            if (s.EqualsNoCase("INSERT")) return VirtualKeyCode.Insert;
            if (s.EqualsNoCase("K_0")) return VirtualKeyCode.NumPad0;
            if (s.EqualsNoCase("K_1")) return VirtualKeyCode.NumPad1;
            if (s.EqualsNoCase("K_2")) return VirtualKeyCode.NumPad2;
            if (s.EqualsNoCase("K_3")) return VirtualKeyCode.NumPad3;
            if (s.EqualsNoCase("K_4")) return VirtualKeyCode.NumPad4;
            if (s.EqualsNoCase("K_5")) return VirtualKeyCode.NumPad5;
            if (s.EqualsNoCase("K_6")) return VirtualKeyCode.NumPad6;
            if (s.EqualsNoCase("K_7")) return VirtualKeyCode.NumPad7;
            if (s.EqualsNoCase("K_8")) return VirtualKeyCode.NumPad8;
            if (s.EqualsNoCase("K_9")) return VirtualKeyCode.NumPad9;
            if (s.EqualsNoCase("KP_DIVIDE")) return VirtualKeyCode.NumPadDivide;
            if (s.EqualsNoCase("KP_EQUAL")) return VirtualKeyCode.NumPadNumLock;
            if (s.EqualsNoCase("KP_MINUS")) return VirtualKeyCode.NumPadSubtract;
            if (s.EqualsNoCase("KP_MULTIPLY")) return VirtualKeyCode.NumPadMultiply;
            if (s.EqualsNoCase("KP_PERIOD")) return VirtualKeyCode.NumPadDecimal;
            if (s.EqualsNoCase("KP_PLUS")) return VirtualKeyCode.NumPadAdd;
            if (s.EqualsNoCase("LEFTARROW")) return VirtualKeyCode.Left;
            if (s.EqualsNoCase("MINUS")) return VirtualKeyCode.Minus;
            if (s.EqualsNoCase("PAGE_DOWN")) return VirtualKeyCode.PageDown;
            if (s.EqualsNoCase("PAGE_UP")) return VirtualKeyCode.PageUp;
            if (s.EqualsNoCase("NUMLOCK")) return VirtualKeyCode.NumLock;
            if (s.EqualsNoCase("PAUSE")) return VirtualKeyCode.Pause;
            if (s.EqualsNoCase("period")) return VirtualKeyCode.Period;
            if (s.EqualsNoCase("PERIOD")) return VirtualKeyCode.Period;
            if (s.EqualsNoCase("PRINT")) return VirtualKeyCode.PrintScreen;
            if (s.EqualsNoCase("RIGHTARROW")) return VirtualKeyCode.Right;
            if (s.EqualsNoCase("ROFO_ALT")) return VirtualKeyCode.Alt;
            if (s.EqualsNoCase("ROFO_ASTERISK")) return VirtualKeyCode.Multiply;
            if (s.EqualsNoCase("ROFO_CTRL")) return VirtualKeyCode.Control;
            if (s.EqualsNoCase("ROFO_MINUS")) return VirtualKeyCode.Subtract;
            if (s.EqualsNoCase("ROFO_PERIOD")) return VirtualKeyCode.Decimal;
            if (s.EqualsNoCase("ROFO_PLUS")) return VirtualKeyCode.Add;
            if (s.EqualsNoCase("ROFO_SHIFT")) return VirtualKeyCode.Shift;
            if (s.EqualsNoCase("SCRLK")) return VirtualKeyCode.ScrollLock;
            if (s.EqualsNoCase("SEMICOLON")) return VirtualKeyCode.SemiColon;
            if (s.EqualsNoCase("SLASH")) return VirtualKeyCode.QuestionMark;
            if (s.EqualsNoCase("SPACE")) return VirtualKeyCode.Space;
            if (s.EqualsNoCase("TAB")) return VirtualKeyCode.Tab;
            if (s.EqualsNoCase("UPARROW")) return VirtualKeyCode.Up;
            if (s.EqualsNoCase("QUOTE")) return VirtualKeyCode.Quote;
            if (s.EqualsNoCase("~y")) return VirtualKeyCode.Apostrophe;
            if (s.EqualsNoCase("LEFT-BRACKET")) return VirtualKeyCode.BracketLeft;
            if (s.EqualsNoCase("RIGHT-BRACKET")) return VirtualKeyCode.BracketRight;
            if (s.EqualsNoCase("BACKSLASH")) return VirtualKeyCode.BackSlash;
            if (s.EqualsNoCase("~w")) return VirtualKeyCode.BackSlash;
            if (s.EqualsNoCase("QUOTE")) return VirtualKeyCode.Quote;
            if (s.EqualsNoCase("BACKQUOTE")) return VirtualKeyCode.Tilde;
            if (s.EqualsNoCase("BACKSPACE")) return VirtualKeyCode.Backspace;

            Tracer.Warning($"ShortcutCommandManager.Convert: Cannot convert the string '{s}'");
            return (VirtualKeyCode)0;
        }

        /// <summary>
        /// Resolves a few named punctuation tokens, then any single-character token lowered with
        /// Char.ToLower, so A and a give the same shortcut. A longer unknown name returns char 0,
        /// which ConvertToShortcut treats as failure.
        /// </summary>
        internal static Char ConvertStringToChar(String s)
        {
            if (s.EqualsNoCase("HASHMARK")) return '#';
            if (s.EqualsNoCase("LEFTPAREN")) return '(';
            if (s.EqualsNoCase("ROFO_COMMA")) return ',';
            if (s.EqualsNoCase("Space")) return ' ';

            if (1 == s.Length)
            {
                return Char.ToLower(s[0]);
            }

            Tracer.Warning($"ShortcutCommandManager.Convert: Cannot convert the string '{s}'");
            return (Char)0;
        }
    }
}
