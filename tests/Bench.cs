/*
 * Shared test state: the program folder and its config.ini path, a list that gathers the raised
 * and configured events as text, a scratch-folder maker, an INI reader, and Restore, which takes a
 * copy of files and writes them back on dispose. Tests run one at a time because Events and these
 * files are shared by all of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LANNOTRA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>What the tests share: the program's folder, the events raised, a scratch folder.</summary>
    static class Bench
    {
        public static readonly string App = Platform.GetAppPath();
        public static readonly string ConfigIni = App + @"\system\config.ini";
        /// <summary>
        /// Grows across tests and is not cleared here; tests clear it before the step whose events
        /// they check.
        /// </summary>
        public static readonly List<string> Events = new List<string>();

        /// <summary>
        /// Static constructor: it runs before the first use of a Bench member, so events raised
        /// before that are not recorded.
        /// </summary>
        static Bench()
        {
            EventCenter.Raised += (message, title) => Events.Add(title + ": " + message);
            EventCenter.Configured += (type, text, code) => Events.Add(type + " " + text + code);
        }

        public static string Scratch()
        {
            // The trailing slash lets callers append a file name directly, as the tests do with
            // autoConfigPath plus a name.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Read(string file, string section, string key)
        {
            string value = String.Empty;
            // A missing key leaves the "none" default passed here, which tests compare against.
            new INI(file, false).ReadINI(section, key, "none", ref value);
            return value;
        }
    }

    /// <summary>Puts the files back as they were (or removes them) when disposed.</summary>
    class Restore : IDisposable
    {
        readonly Dictionary<string, byte[]> saved = new Dictionary<string, byte[]>();

        public Restore(params string[] files)
        {
            // A null entry marks a file that did not exist, so Dispose deletes it instead of
            // writing it back.
            foreach (string f in files) saved[f] = File.Exists(f) ? File.ReadAllBytes(f) : null;
        }

        public void Dispose()
        {
            foreach (var f in saved)
            {
                if (f.Value == null) File.Delete(f.Key);
                else File.WriteAllBytes(f.Key, f.Value);
            }
        }
    }
}
