using System;
using System.IO;

namespace Zalbevan.AfterEffectsPlugin
{
    public partial class DictionaryFile
    {
        /// <summary>
        /// Reads the stream from its start and leaves it open, so it can be read again. Each line is
        /// "&lt;display name&gt;&lt;INDENT_SEPARATOR&gt;&lt;columns&gt;": the columns are handed on as the
        /// line and the display name beside them; reading stops when the action returns false.
        /// </summary>
        private static void ReadFile(Stream stream, Func<string, string, Boolean> lineAction)
        {
            stream.Seek(0, SeekOrigin.Begin);
            using (var reader = new StreamReader(stream, leaveOpen: true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var separator = line.IndexOf(DictionarySeparators.INDENT_SEPARATOR);
                    var handedOn = separator < 0
                        ? lineAction(line, "")
                        : lineAction(line.Substring(separator + 1), line.Substring(0, separator));
                    if (!handedOn)
                    {
                        return;
                    }
                }
            }
        }
    }
}
