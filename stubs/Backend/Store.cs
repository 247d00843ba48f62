// Stand-in for the app's web server: its data folder. The folder named by env BACKEND_DATA_DIR
// (default a new temp folder) is seeded once from stubs/Backend/data and then holds the catalog,
// the served files and everything the app sends (gallery uploads, counts, devices, receipt checks).
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Backend
{
    public sealed class Store
    {
        static readonly Regex SafeName = new Regex("^[A-Za-z0-9_-]+$");

        public readonly object Lock = new object();

        public string Dir { get; }

        public Store(string dir, string seedDir)
        {
            Dir = Path.GetFullPath(dir);
            Directory.CreateDirectory(Dir);
            string marker = Path.Combine(Dir, ".seeded");
            if (!File.Exists(marker))
            {
                CopyTree(seedDir, Dir);
                File.WriteAllText(marker, seedDir);
            }
        }

        public static bool IsSafeName(string name)
        {
            return name != null && SafeName.IsMatch(name);
        }

        // Full path of a file under the data folder, or null when the path would leave it.
        public string PathOf(string relative)
        {
            string full = Path.GetFullPath(Path.Combine(Dir, relative));
            return full.StartsWith(Dir + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? full : null;
        }

        public JsonNode Read(string relative)
        {
            string path = PathOf(relative);
            if (path == null || !File.Exists(path))
            {
                return null;
            }
            lock (Lock)
            {
                return JsonNode.Parse(File.ReadAllText(path));
            }
        }

        public void Write(string relative, JsonNode node)
        {
            string path = PathOf(relative);
            lock (Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string temp = path + ".tmp";
                File.WriteAllText(temp, node.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temp, path, true);
            }
        }

        static void CopyTree(string from, string to)
        {
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.Combine(to, Path.GetRelativePath(from, dir)));
            }
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, Path.Combine(to, Path.GetRelativePath(from, file)), true);
            }
        }
    }
}
