/*
 * Holds a lookup of command help data read from a language-specific help text file, falling back
 * to an embedded English resource when that file is absent. Load opens the stream, keeps it open
 * and parses it into memory through ReadLines and ParseCallback. GetDisplayName and GetGroupName
 * then answer from that map, deriving a display name from the id itself for unknown commands. The
 * stream stays open until Dispose or the next Load, so ReadLines can re-read it in between.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Zalbevan.AfterEffectsPlugin
{
    public partial class DictionaryFile : IDictionaryFile, IDisposable
    {
        /// <summary>
        /// Keyed by the last column of each accepted COMMAND line; a later line with the same key
        /// overwrites the earlier entry.
        /// </summary>
        private Dictionary<String, Data> dictHelp = new Dictionary<string, Data>();

        //Stream of the file we read from (wherever its from)
        private Stream fileStream = null;

        /// <summary>
        /// Guards Dispose so that a second call does nothing.
        /// </summary>
        private bool disposedValue;


        public void Load(string appDirectory, string language)
        {
            // A repeated Load disposes the previous stream before replacing it, so only one open
            // stream is held at a time.
            if (this.fileStream != null)
            {
                Tracer.Warning("DictionaryFile.Load - file stream has already been loaded. "
                               + "A Dispose-call after the last Load-call is suggested.");

                this.fileStream.Dispose();
            }

            // For example appDirectory "C:\App" and language "de" give
            // "C:\App\Assets\de\help_de.txt".
            string fileName = Path.Combine(appDirectory, "Assets", language, "help_" + language + ".txt");

            //Try to find an external file, otherwise use the embedded one
            this.fileStream = GetValidHelpFile(fileName);

            // Parsing clears the map first, so entries from an earlier Load do not survive.
            ReadFileToMemory();
        }

        public string GetDisplayName(String commandId)
        {
            if (!this.dictHelp.ContainsKey(commandId))
            {
                // Unknown ids still get a readable name built from the id text instead of null.
                return this.CreateDisplayName(commandId);
            }

            return this.dictHelp[commandId].displayName;
        }

        public string GetGroupName(string commandId)
        {
            if (!this.dictHelp.ContainsKey(commandId))
            {
                // Unknown ids yield an empty string, never null.
                return "";
            }

            return this.dictHelp[commandId].groupName;
        }


        //Reads all lines from the open stream and passes them to the given action
        public void ReadLines(Func<string, string, Boolean> lineAction)
        {
            if (this.fileStream == null)
            {
                Tracer.Error("DictionaryFile.ReadFile - File stream is not loaded.");
                return;
            }

            ReadFile(this.fileStream, lineAction);
        }


        private void ReadFileToMemory()
        {
            if (this.fileStream == null)
            {
                Tracer.Error("DictionaryFile.ReadFileToMemory - file stream is not loaded.");
                return;
            }

            this.dictHelp.Clear();
            // ParseCallback fills dictHelp for each line that ReadFile passes to it.
            ReadLines(ParseCallback);

            Tracer.Trace($"DictionaryFile.ReadFileToMemory - read {dictHelp.Count} entries.");
        }


        private Stream GetValidHelpFile(string fileName)
        {
            Stream result;
            try
            {
                Tracer.Trace($"DictionaryFile.ReadDictFile - using language file '{fileName}'...");

                if (File.Exists(fileName))
                {
                    Tracer.Trace("DictionaryFile.ReadDictFile - file successfully found.");
                    // The stream is opened read-only and is owned by this instance until Dispose
                    // or the next Load.
                    return new FileStream(fileName, FileMode.Open, FileAccess.Read);
                }

                Tracer.Trace("DictionaryFile.ReadDictFile - file NOT FOUND.");
            }
            catch (Exception e)
            {
                Tracer.Warning("DictionaryFile.ReadDictFile - FAILED to load file stream.", e);
            }


            // For the supported languages, the file can be found in the embedded
            // resources.
            try
            {
                // The embedded fallback is always the English file, whatever language was
                // requested.
                result = Assembly.GetExecutingAssembly()
                                 .GetManifestResourceStream("AfterEffectsPlugin.Resources.help_en.txt");
            }
            catch (Exception e)
            {
                Tracer.Warning("DictionaryFile.ReadDictFile - FAILED to load embedded resource stream.", e);
                // Only a failure of the embedded lookup is fatal; a missing or unreadable external
                // file just falls through to here.
                throw new Exception("Failed to load any help_xx.txt file!");
            }

            return result;
        }

        private string CreateDisplayName(String s)
        {
            return s.SplitWords().FirstCharToUpper().Trim();
        }


        private bool ParseCallback(string line, string commandNamePrefix)
        {
            // Lines not starting with COMMAND are skipped; every path in this callback returns
            // true.
            if (!line.StartsWithNoCase("COMMAND"))
            {
                return true;
            }

            //Split into column entries
            var tokens = line.SplitCsv(DictionarySeparators.INDENT_SEPARATOR);

            // Only rows with exactly 31 or 33 columns are accepted; any other count is silently
            // skipped.
            if (tokens.Length != 31 && tokens.Length != 33)
            {
                return true;
            }


            string groupName = this.CreateDisplayName(tokens[27]);
            if (tokens.Length == 33)
            {
                // With 33 columns the group gains a second level, e.g. tokens[27] "view" and
                // tokens[7] "zoom" give something like "View / Zoom".
                groupName += " / " + this.CreateDisplayName(tokens[7]);
            }

            //And create new Data element
            this.dictHelp[tokens[tokens.Length - 1]] = new Data
            {
                displayName = commandNamePrefix,
                groupName = groupName
            };

            return true;
        }

        private class Data
        {
            public string groupName { get; set; }
            public string displayName { get; set; }
        }


        protected virtual void Dispose(Boolean disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // The map is left intact, so lookups keep working after Dispose.
                    if (this.fileStream != null)
                    {
                        this.fileStream.Dispose();
                        this.fileStream = null;
                    }
                }

                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
