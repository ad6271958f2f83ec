using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// File helpers; folders and names are used as given.
    /// </summary>
    public static class SOLNOTECFile
    {
        public static void EnsureDirectory(string folder)
        {
            Directory.CreateDirectory(folder);
        }

        /// <summary>Names of the files in the folder that match the pattern; none when the folder is missing.</summary>
        public static List<string> List(string folder, string pattern)
        {
            if (!Directory.Exists(folder))
                return new List<string>();
            return Directory.GetFiles(folder, pattern).Select(Path.GetFileName).ToList();
        }

        /// <summary>True for a file or a folder of that name.</summary>
        public static bool Exists(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>Write through a temporary file and a rename, so readers never see a partial file.</summary>
        public static void WriteAtomic(string folder, string name, string text)
        {
            string temp = Path.Combine(folder, "." + name + ".tmp");
            File.WriteAllText(temp, text);
            File.Move(temp, Path.Combine(folder, name), true);
        }

        public static void Delete(string folder, string name)
        {
            File.Delete(Path.Combine(folder, name));
        }
    }
}
