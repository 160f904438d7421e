// Stand-in for the Zalbevan software's plug-in API (the host): tracing and the helpers and extensions it
// offers plug-ins. Only the members the After Effects plug-in calls.
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    /// <summary>
    /// Traces go to the standard error stream, one line each.
    /// </summary>
    public static class Tracer
    {
        public static void Trace(String message, Exception exception = null) => Write("trace", message, exception);

        public static void Warning(String message, Exception exception = null) => Write("warning", message, exception);

        public static void Warning(Exception exception, String message) => Write("warning", message, exception);

        public static void Error(String message, Exception exception = null) => Write("error", message, exception);

        public static void Error(Exception exception, String message) => Write("error", message, exception);

        private static void Write(String level, String message, Exception exception)
            => Console.Error.WriteLine(exception == null ? $"[{level}] {message}" : $"[{level}] {message} ({exception.Message})");
    }

    public static class Helpers
    {
        public static Boolean IsWindows() => OperatingSystem.IsWindows();

        public static Boolean IsMacintosh() => OperatingSystem.IsMacOS();

        public static Task StartNewTask(Action action, TaskCreationOptions options) => Task.Factory.StartNew(action, options);
    }

    public static class IoHelpers
    {
        public static void WriteTextFile(String filePath, String text) => File.WriteAllText(filePath, text);
    }

    public static class NetworkHelpers
    {
        public static Int32 GetPort(EndPoint endPoint) => ((IPEndPoint)endPoint).Port;
    }

    public class DictionaryNoCase<T> : Dictionary<String, T>
    {
        public DictionaryNoCase() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// A null key finds nothing instead of throwing.
        /// </summary>
        public static Boolean TryGetValueSafe<T>(this Dictionary<String, T> dictionary, String key, out T value)
        {
            value = default;
            return key != null && dictionary.TryGetValue(key, out value);
        }

        public static Boolean IsMatch(this String text, String pattern) => text != null && Regex.IsMatch(text, pattern);

        public static Boolean EqualsNoCase(this String text, String other) => String.Equals(text, other, StringComparison.OrdinalIgnoreCase);

        public static Boolean StartsWithNoCase(this String text, String prefix) => text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Splits camel case into words: "DecreaseLayerOrder" gives "Decrease Layer Order".
        /// </summary>
        public static String SplitWords(this String text) => Regex.Replace(text, "(?<=[a-z0-9])(?=[A-Z])", " ");

        public static String FirstCharToUpper(this String text) => text.Length == 0 ? text : Char.ToUpper(text[0]) + text.Substring(1);

        /// <summary>
        /// Splits on the separator outside double quotes; the quotes stay in the fields.
        /// </summary>
        public static String[] SplitCsv(this String text, Char separator)
        {
            var fields = new List<String>();
            var quoted = false;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (text[i] == separator && !quoted)
                {
                    fields.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }

            fields.Add(text.Substring(start));
            return fields.ToArray();
        }

        public static String ReadTextFile(this Assembly assembly, String resourceName)
        {
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Writes the resource to the file, creating its folder; an existing file is overwritten.
        /// </summary>
        public static void ExtractFile(this Assembly assembly, String resourceName, String filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (var resource = assembly.GetManifestResourceStream(resourceName))
            using (var file = File.Create(filePath))
            {
                resource.CopyTo(file);
            }
        }
    }
}
