/*
 * Reads and writes key=value lines of INI files. It loads all lines, finds the section header,
 * then finds the key inside that section, trimming and ignoring case for both. A read returns the
 * trimmed text after the first '=', or an empty string when the file, section or key is missing. A
 * write replaces the key's line, inserts it into its section, or appends a new section, then
 * rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace INIFileInterop
{
    public static class INIWrapper
    {
        public static string GetINIValue(string file, string section, string key)
        {
            List<string> lines = ReadLines(file);
            int start = FindSection(lines, section);
            int at = FindKey(lines, start, key);
            if (at < 0)
                return "";
            string line = lines[at];
            // The value is everything after the first '=', so it may itself contain '='; for
            // example "PROMPT = User Name" gives "User Name".
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        public static void WriteINIValue(string file, string section, string key, string value)
        {
            string text = File.Exists(file) ? File.ReadAllText(file, Encoding.Default) : "";
            // Keeps CRLF if the file already has it; a new or LF-only file gets the platform
            // newline.
            string newLine = text.Contains("\r\n") ? "\r\n" : Environment.NewLine;
            List<string> lines = ReadLines(file);
            int start = FindSection(lines, section);
            int at = FindKey(lines, start, key);
            if (at >= 0)
                lines[at] = key + "=" + value;
            else if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                int end = start + 1;
                while (end < lines.Count && !lines[end].Trim().StartsWith("["))
                    end++;
                // Backs up over blank lines so the new key follows the section's last entry and
                // the blank line before the next header stays where it is.
                while (end > start + 1 && lines[end - 1].Trim() == "")
                    end--;
                lines.Insert(end, key + "=" + value);
            }
            File.WriteAllText(file, string.Join(newLine, lines) + newLine, Encoding.Default);
        }

        private static List<string> ReadLines(string file)
        {
            List<string> lines = new List<string>();
            if (File.Exists(file))
                lines.AddRange(File.ReadAllLines(file, Encoding.Default));
            return lines;
        }

        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
                if (string.Equals(lines[i].Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        private static int FindKey(List<string> lines, int start, string key)
        {
            if (start < 0)
                return -1;
            // The scan stops at the next line starting with '[', so keys in later sections never
            // match; a line with no '=', or one starting with '=', is skipped.
            for (int i = start + 1; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
            {
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
