using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace osu.Configuration
{
    /// <summary>
    /// A text file of "Key = Value" lines. Keys are matched without regard to case and written
    /// back in the order they were first read or set; blank lines and lines starting with '#' are
    /// skipped.
    /// </summary>
    internal sealed class ConfigFile
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> order = new List<string>();

        internal string Path;

        internal ConfigFile(string path)
        {
            Path = path;
        }

        /// <summary>
        /// The value of a key, or null.
        /// </summary>
        internal string Get(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        internal void Set(string key, string value)
        {
            if (!values.ContainsKey(key))
                order.Add(key);
            values[key] = value ?? "";
        }

        /// <summary>
        /// Replaces what is held with the file's lines; a missing file leaves nothing held.
        /// </summary>
        internal void Read()
        {
            values.Clear();
            order.Clear();
            if (!File.Exists(Path))
                return;
            foreach (string line in File.ReadAllLines(Path))
            {
                string trimmed = line.Trim();
                int equals = trimmed.IndexOf('=');
                if (trimmed.Length == 0 || trimmed[0] == '#' || equals <= 0)
                    continue;
                Set(trimmed.Substring(0, equals).Trim(), trimmed.Substring(equals + 1).Trim());
            }
        }

        internal void Write()
        {
            StringBuilder text = new StringBuilder();
            foreach (string key in order)
                text.Append(key).Append(" = ").Append(values[key]).AppendLine();
            File.WriteAllText(Path, text.ToString());
        }
    }
}
