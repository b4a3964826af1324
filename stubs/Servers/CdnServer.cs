// Stand-in for the resource CDN: serves the files of a folder over HTTP on 127.0.0.1 and keeps the
// paths it was asked for.
using System.Collections.Generic;
using System.IO;

namespace Servers
{
    public class CdnServer : HttpStandIn
    {
        readonly string root;
        public readonly List<string> requested = new List<string>();

        public CdnServer(string folder)
        {
            root = Path.GetFullPath(folder);
        }

        protected override (int, byte[]) Handle(string method, string path, Dictionary<string, string> form)
        {
            lock (requested) requested.Add(path);
            string file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
            if (!file.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(file)) return (404, new byte[0]);
            return (200, File.ReadAllBytes(file));
        }
    }
}
