using System;
using System.Collections.Generic;
using System.IO;

namespace LANNOTRA
{
    public static class FileUtil
    {
        public static void MKDir(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static List<FileInfo> FileList(string path)
        {
            return new List<FileInfo>(new DirectoryInfo(path).GetFiles());
        }

        public static bool IsFileExist(string file)
        {
            return File.Exists(file);
        }
    }

    /// <summary>
    /// An INI file held as its lines. Constructed with autoWrite true, each WriteINI reaches the file
    /// at once; with false, the values reach it at Save.
    /// </summary>
    public class INI
    {
        string path;
        bool autoWrite;
        List<string> lines = new List<string>();

        public INI(string path, bool autoWrite)
        {
            this.path = path;
            this.autoWrite = autoWrite;
            if (File.Exists(path)) lines.AddRange(File.ReadAllLines(path));
        }

        // The index of the section's header line, or -1.
        int FindSection(string section)
        {
            return lines.FindIndex(l => String.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
        }

        // The index of the key's line in the section starting at start, or -1.
        int FindKey(int start, string key)
        {
            for (int i = start + 1; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
            {
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && String.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        public void ReadINI(string section, string key, string defaultValue, ref string value)
        {
            int s = FindSection(section);
            int k = s < 0 ? -1 : FindKey(s, key);
            value = k < 0 ? defaultValue : lines[k].Substring(lines[k].IndexOf('=') + 1).Trim();
        }

        public void WriteINI(string section, string key, string value)
        {
            int s = FindSection(section);
            if (s < 0)
            {
                lines.Add("[" + section + "]");
                s = lines.Count - 1;
            }
            int k = FindKey(s, key);
            if (k >= 0)
                lines[k] = key + "=" + value;
            else
            {
                // A new key goes after the section's last key line.
                int end = s + 1;
                while (end < lines.Count && !lines[end].TrimStart().StartsWith("[")) end++;
                while (end > s + 1 && lines[end - 1].Trim() == "") end--;
                lines.Insert(end, key + "=" + value);
            }
            if (autoWrite) Save(path);
        }

        /// <summary>
        /// Writes the file where it was opened; callers pass that file's path, its bare name or "".
        /// </summary>
        public void Save(string file)
        {
            File.WriteAllLines(path, lines);
        }
    }

    /// <summary>
    /// A text file read and written as lines: path + file.
    /// </summary>
    public class Log
    {
        string file;

        public Log(string path, string file)
        {
            this.file = path + file;
        }

        /// <summary>
        /// count lines (-1 for all) from line start; with split, each line's fields at separator are
        /// given as items. A missing file gives no lines.
        /// </summary>
        public List<string> ReadAll(int count, char separator, int start, bool split)
        {
            List<string> result = new List<string>();
            if (!File.Exists(file)) return result;
            string[] all = File.ReadAllLines(file);
            for (int i = start; i < all.Length && (count < 0 || i < start + count); i++)
            {
                if (split) result.AddRange(all[i].Split(separator));
                else result.Add(all[i]);
            }
            return result;
        }

        /// <summary>
        /// Replaces the file with the header line.
        /// </summary>
        public void OpenOverwrite(string header)
        {
            File.WriteAllLines(file, new string[] { header });
        }

        /// <summary>
        /// Writes the lines after what the file holds.
        /// </summary>
        public void Overwrite(List<string> content)
        {
            File.AppendAllLines(file, content);
        }
    }
}

namespace LANNOTRA.TextComponent
{
    public static class TextUtil
    {
        /// <summary>
        /// The value of key inside section (given with its brackets, e.g. "[SYSTEM]"), or defaultValue.
        /// </summary>
        public static string GetINI(List<string> lines, string section, string key, string defaultValue)
        {
            bool inSection = false;
            foreach (string line in lines)
            {
                if (line.StartsWith("[")) inSection = line == section;
                else if (inSection && line.StartsWith(key + "=")) return line.Substring(key.Length + 1);
            }
            return defaultValue;
        }
    }
}
