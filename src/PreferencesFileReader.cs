/*
 * Parses INI-style preference text line by line and reports each section header and key-value pair
 * through events, letting a handler stop the read early by setting Cancel. Lines are trimmed;
 * blank lines and lines starting with '#' are skipped, '[' lines open a group, and a trailing
 * backslash joins a line with the following one. ReadFile opens a path and delegates to
 * ReadStream, turning any exception into a false result. GetEntryValue builds a reader with a
 * one-off handler to fetch a single value.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Zalbevan.AfterEffectsPlugin
{
    // Helper class for simple reading of preferences files which contain sections of key-value pairs.
    public class PreferencesFileReader
    {
        /// <summary>
        /// Handlers set Cancel to true to make ReadStream stop immediately and return false.
        /// </summary>
        public class NewGroupEventArgs : System.ComponentModel.CancelEventArgs
        {
            private readonly string _groupName;

            public string GroupName { get { return this._groupName; } }

            public NewGroupEventArgs(string groupName)
            {
                this.Cancel = false;
                this._groupName = groupName;
            }
        }

        /// <summary>
        /// Carries the enclosing group name as well, so one handler can filter by group and key.
        /// </summary>
        public class NewEntryEventArgs : NewGroupEventArgs
        {
            private readonly string _entryName;
            private readonly string _entryValue;

            public string EntryName { get { return this._entryName; } }
            public string EntryValue { get { return this._entryValue; } }

            public NewEntryEventArgs(string groupName, string entryName, string entryValue) : base(groupName)
            {
                this._entryName = entryName;
                this._entryValue = entryValue;
            }
        }

        // Event handlers.
        public event EventHandler<NewGroupEventArgs> NewGroup;
        public event EventHandler<NewEntryEventArgs> NewEntry;

        /// Read input file.  
        public bool ReadFile(string filePath)
        {
            try
            {
                using (var file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // Disposing the StreamReader in ReadStream also closes this stream; the using
                    // block here is then a harmless second close.
                    return ReadStream(file);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error("Exception while parsing preferences file: ", ex);
                return false;
            }
        }

        /// Read input stream. 
        public bool ReadStream(Stream stream)
        {
            // Continuation state spans lines: fragments accumulate in contLine until a line
            // without a trailing backslash completes the entry.
            bool continuation = false;  // Multi-line entry status.
            string contLine = "";
            string groupName = "";

            try
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string line = "";
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        // Because comment, group and continuation checks come first, a line
                        // beginning with '#' or '[' inside a continuation is treated as a comment
                        // or group, not joined.
                        if (!line.StartsWith("#") && !String.IsNullOrEmpty(line))
                        {
                            // Is this new group?
                            if (line.StartsWith("["))
                            {
                                // Extract group name.
                                Match m = Regex.Match(line, @"\[(.*)\]");
                                // The pattern is greedy, so "[a]b]" yields the group "a]b" and
                                // "[Main] note" yields "Main"; lines with '[' but no closing ']'
                                // are skipped.
                                if (!m.Success || m.Groups.Count != 2)
                                {
                                    Tracer.Trace("MatchGroup " + line + " - invalid group name format.");
                                    continue;
                                }
                                groupName = m.Groups[1].Value;

                                // Group event handling.
                                if (NewGroup != null)
                                {
                                    var args = new NewGroupEventArgs(groupName);
                                    NewGroup(this, args);
                                    if (args.Cancel)
                                    {
                                        return false;
                                    }
                                }
                            }
                            else if (line.EndsWith("\\"))  // Continuation line?
                            {
                                continuation = true;
                                // The backslash is removed, e.g. "path=C:\\" then "dir" gives
                                // "path=C:dir" once the next line arrives.
                                contLine += line.Substring(0, line.Length - 1);
                            }
                            else
                            {
                                if (continuation)
                                {
                                    line = contLine + line;
                                    continuation = false;
                                    contLine = "";
                                }

                                // Entries that appear before the first group header are dropped
                                // without an event.
                                if (!String.IsNullOrEmpty(groupName))
                                {
                                    // Extract key-value using the first instance of "=".
                                    var sep = line.IndexOf('=');
                                    // A result of -1 means no '=' and 0 means an empty key; both
                                    // lines are skipped.
                                    if (sep <= 0)
                                    {
                                        Tracer.Trace("MatchEntry " + line + " - invalid entry format.");
                                        continue;
                                    }
                                    var name = line.Substring(0, sep).Trim();
                                    var value = line.Substring(sep + 1).Trim();

                                    // Unwrap quoted values.
                                    name = name.Trim('"');
                                    // Trim removes every leading and trailing quote, so "Size =
                                    // \"12\"" gives name Size and value 12.
                                    value = value.Trim('"');

                                    // Entry event handling.
                                    if (NewEntry != null)
                                    {
                                        var args = new NewEntryEventArgs(groupName, name, value);
                                        NewEntry(this, args);
                                        if (args.Cancel)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by event handlers also land here and end the read with false.
                Tracer.Trace("Invalid preferences file format. ", ex);
                return false;
            }
            return true;
        }

        // Helper call to load one entry and return default if not found.
        public static string GetEntryValue(string fileName, string groupName, string entryName, string defaultValue)
        {
            // Stays defaultValue when the file is missing, unreadable or holds no matching entry.
            string value = defaultValue;
            var reader = new PreferencesFileReader();
            reader.NewEntry += (sender, args) =>
            {
                if (args.GroupName.EqualsNoCase(groupName))
                {
                    if (args.EntryName.EqualsNoCase(entryName))
                    {
                        value = args.EntryValue;
                        // Cancelling stops at the first match, so the earliest matching entry
                        // wins; the resulting false from ReadFile is ignored on purpose.
                        args.Cancel = true;
                    }
                }
            };
            reader.ReadFile(fileName);

            return value;
        } // GetEntryValue
    } // PreferencesFileReader
}
