using System;
using System.Collections.Generic;
using System.IO;

namespace AsuraInstalador {
    // La búsqueda de fondo: copias del juego, carpetas de RPCS3 y la actualización y los
    // DLC ya instalados, en las carpetas habituales.
    class Busqueda {
        public List<string> Juegos = new List<string>(), Isos = new List<string>(), Rpcs3 = new List<string>(), Instalados = new List<string>();
        readonly HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static Busqueda Run(KeyValuePair<string, int>[] roots) {
            Busqueda b = new Busqueda();
            foreach (KeyValuePair<string, int> r in roots)
                if (!string.IsNullOrEmpty(r.Key)) b.Walk(r.Key, r.Value);
            return b;
        }

        public static KeyValuePair<string, int>[] DefaultRoots(string prev) {
            List<KeyValuePair<string, int>> l = new List<KeyValuePair<string, int>>();
            if (prev != null) l.Add(new KeyValuePair<string, int>(prev, 3));
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            foreach (string d in new[] { Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Info.P(home, "Downloads") })
                if (d.Length > 0) l.Add(new KeyValuePair<string, int>(d, 4));
            try {
                foreach (DriveInfo d in DriveInfo.GetDrives())
                    try { if (d.DriveType == DriveType.Fixed && d.IsReady) l.Add(new KeyValuePair<string, int>(d.RootDirectory.FullName, 3)); }
                    catch (Exception) { }
            } catch (Exception) { }
            return l.ToArray();
        }

        void Walk(string dir, int depth) {
            string bare = dir.TrimEnd('\\', '/'), name = Path.GetFileName(bare);
            if (!seen.Add(bare)) return;
            // una carpeta PS3_GAME se mira entera con Juego.Inspect: no hace falta listarla.
            if (string.Equals(name, "PS3_GAME", StringComparison.OrdinalIgnoreCase)) {
                if (Juego.Inspect(dir).Ok) Add(Juegos, dir);
                return;
            }
            string[] files, dirs;
            try { files = Directory.GetFiles(dir); dirs = Directory.GetDirectories(dir); }
            catch (Exception) { return; }   // sin permiso o desaparecida: se salta
            if (string.Equals(name, Sfo.Id, StringComparison.OrdinalIgnoreCase) && !Directory.Exists(Info.P(dir, "PS3_GAME")) && Contenido.Look(dir, null).Ok) Add(Instalados, dir);
            foreach (string f in files) {
                if (string.Equals(Path.GetExtension(f), ".iso", StringComparison.OrdinalIgnoreCase) && Juego.Inspect(f).Ok) Add(Isos, f);
                if (string.Equals(Path.GetFileName(f), "rpcs3.exe", StringComparison.OrdinalIgnoreCase)) {
                    Add(Rpcs3, dir);
                    string game = Info.P(dir, "dev_hdd0", "game", Sfo.Id);
                    if (Contenido.Look(game, null).Ok) Add(Instalados, game);
                }
            }
            if (depth <= 0) return;
            foreach (string d in dirs) {
                try { if ((File.GetAttributes(d) & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.ReparsePoint)) != 0) continue; }
                catch (Exception) { continue; }
                Walk(d, depth - 1);
            }
        }

        static void Add(List<string> l, string path) { if (!l.Exists(x => string.Equals(x, path, StringComparison.OrdinalIgnoreCase))) l.Add(path); }
    }
}
