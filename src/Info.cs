using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace AsuraInstalador {
    // El idioma de los textos: español si el sistema lo está (o con --idioma es).
    static class L {
        public static bool Es = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "es";
        public static string T(string es, string en) { return Es ? es : en; }
    }

    // Rutas, archivos, el registro y los accesos directos.
    static class Info {
        const string Uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\AsurasWrathPC";
        const string LinkName = "Asura's Wrath.lnk";

        public static string P(params string[] parts) { return Path.Combine(parts); }

        public static Stream Resource(string name) { return typeof(Info).Assembly.GetManifestResourceStream(name); }

        public static string Sha1(string file) {
            using (SHA1 sha = SHA1.Create()) using (FileStream fs = File.OpenRead(file)) {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in sha.ComputeHash(fs)) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        // el sha1 del EBOOT.elf del que salió el port: la línea NOMBRE=<40 hex> de su setup.sh.
        static string ebootSha1; static bool ebootRead;
        public static string EbootSha1 {
            get {
                if (ebootRead) return ebootSha1;
                ebootRead = true;
                try {
                    using (Stream s = Resource("port.zip")) if (s != null) using (ZipArchive z = new ZipArchive(s, ZipArchiveMode.Read))
                        foreach (ZipArchiveEntry e in z.Entries) {
                            if (e.FullName.Split('/').Length != 2 || e.Name != "setup.sh") continue;
                            using (StreamReader r = new StreamReader(e.Open())) {
                                Match m = Regex.Match(r.ReadToEnd(), @"^\s*[A-Za-z_][A-Za-z0-9_]*=[""']?([0-9a-fA-F]{40})[""']?\s*$", RegexOptions.Multiline);
                                if (m.Success) ebootSha1 = m.Groups[1].Value.ToLowerInvariant();
                            }
                        }
                } catch (Exception) { }
                return ebootSha1;
            }
        }

        // una ruta tal como la escribe o la pega el usuario: sin espacios alrededor ni comillas.
        public static string Unquote(string path) { return (path ?? string.Empty).Trim().Trim('"').Trim(); }

        // sin espacios, acentos ni signos: las herramientas de compilación no los admiten.
        public static bool CleanPath(string p) { return !string.IsNullOrEmpty(p) && Regex.IsMatch(p, @"^[A-Za-z0-9\\/:._-]+$"); }

        public static bool IsPort(string dir) {
            try { return !string.IsNullOrEmpty(dir) && File.Exists(Path.Combine(dir, "setup.sh")); }
            catch (Exception) { return false; }
        }

        // ya compilado: setup.sh dejó su traducción en build/recomp.
        public static bool Compiled(string dir) {
            try { string r = P(dir, "build", "recomp"); return Directory.Exists(r) && Directory.GetFiles(r, "*.cpp").Length > 0; }
            catch (Exception) { return false; }
        }

        public static string Previous() {
            try {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Uninstall)) {
                    string dir = k != null ? k.GetValue("InstallLocation") as string : null;
                    return IsPort(dir) ? dir : null;
                }
            } catch (Exception) { return null; }
        }

        public static IEnumerable<string> OtherPorts(string root) {
            List<string> l = new List<string>();
            foreach (string d in new[] { Previous(), LinkDir(DesktopLink) }) {
                if (d == null || Inside(d, root) && Inside(root, d)) continue;   // la misma carpeta que root
                if (IsPort(d) && !l.Exists(x => string.Equals(x, d, StringComparison.OrdinalIgnoreCase))) l.Add(d);
            }
            return l;
        }

        public static string FindMsys(string dir) {
            List<string> l = new List<string>();
            try { if (dir != null) l.Add(File.ReadAllText(P(dir, "build", "msys.txt")).Trim().TrimEnd('\\', '/')); }
            catch (Exception) { }
            l.Add(@"C:\msys64");
            foreach (string m in l)
                try { if (m.Length > 0 && File.Exists(P(m, "usr", "bin", "bash.exe"))) return m; }
                catch (Exception) { }
            return null;
        }

        public static readonly string[] MsysUrls = {
            "https://github.com/msys2/msys2-installer/releases/download/nightly-x86_64/msys2-x86_64-latest.exe",
            "https://repo.msys2.org/distrib/msys2-x86_64-latest.exe"
        };

        public static string Gb(long bytes) { return (bytes / 1e9).ToString("0.0", CultureInfo.InvariantCulture) + " GB"; }

        // líneas clave=valor (lanzador.ini, opciones.txt).
        static bool IsKey(string line, string key) { int eq = line.IndexOf('='); return eq > 0 && line.Substring(0, eq).Trim() == key; }

        public static string ReadKey(string file, string key) {
            try {
                foreach (string l in File.ReadAllLines(file))
                    if (IsKey(l, key)) return l.Substring(l.IndexOf('=') + 1).Trim();
            } catch (Exception) { }
            return string.Empty;
        }

        public static void SetKey(string file, string key, string value) {
            string text = File.Exists(file) ? File.ReadAllText(file) : string.Empty;
            string nl = text.Contains("\r\n") ? "\r\n" : text.Contains("\n") ? "\n" : Environment.NewLine;
            List<string> lines = new List<string>(text.Replace("\r\n", "\n").Split('\n'));
            if (lines[lines.Count - 1].Length == 0) lines.RemoveAt(lines.Count - 1);
            int at = lines.FindIndex(l => IsKey(l, key));
            if (at >= 0) lines[at] = key + "=" + value; else lines.Add(key + "=" + value);
            File.WriteAllText(file, string.Join(nl, lines.ToArray()) + nl, new UTF8Encoding(false));
        }

        public static string DesktopLink { get { return P(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), LinkName); } }

        public static string StartMenuDir {
            get {
                // sin menú Inicio conocido (Mono), la carpeta que Windows usa para él.
                string programs = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                if (programs.Length == 0) programs = P(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Start Menu", "Programs");
                return P(programs, Path.GetFileNameWithoutExtension(LinkName));
            }
        }

        public static bool Inside(string path, string root) {
            if (path == null || root == null) return false;
            path = path.TrimEnd('\\', '/'); root = root.TrimEnd('\\', '/');
            return string.Equals(path, root, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);
        }

        // — los accesos directos: el formato Shell Link (.lnk) escrito a mano, sin COM ——
        static readonly byte[] LinkClsid = new Guid("00021401-0000-0000-C000-000000000046").ToByteArray();

        public static void Shortcut(string lnk, string target, string args, string workDir, string icon, string desc) {
            int iconIndex = 0; string iconPath = icon ?? string.Empty;
            int comma = iconPath.LastIndexOf(',');
            if (comma > 0 && int.TryParse(iconPath.Substring(comma + 1), out iconIndex)) iconPath = iconPath.Substring(0, comma);
            byte[] ansi = Encoding.Default.GetBytes(target);
            byte[] wide = Encoding.Unicode.GetBytes(target);
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms)) {
                // cabecera: HasLinkInfo | HasName | HasWorkingDir | HasIconLocation | IsUnicode (+ HasArguments)
                int flags = 0x02 | 0x04 | 0x10 | 0x40 | 0x80 | (string.IsNullOrEmpty(args) ? 0 : 0x20);
                w.Write(0x4C); w.Write(LinkClsid); w.Write(flags); w.Write(0x20 /* archivo normal */);
                long now = DateTime.Now.ToFileTime();
                w.Write(now); w.Write(now); w.Write(now);
                w.Write(File.Exists(target) ? (int)new FileInfo(target).Length : 0);
                w.Write(iconIndex); w.Write(1 /* SW_SHOWNORMAL */); w.Write((short)0); w.Write((short)0); w.Write(0); w.Write(0);
                // LinkInfo: VolumeID y la ruta local, en ANSI y en Unicode.
                const int head = 0x24, volume = 0x11;
                int baseAt = head + volume, suffixAt = baseAt + ansi.Length + 1, wideAt = suffixAt + 1, wideSuffixAt = wideAt + wide.Length + 2;
                w.Write(wideSuffixAt + 2); w.Write(head); w.Write(1 /* VolumeIDAndLocalBasePath */);
                w.Write(head); w.Write(baseAt); w.Write(0); w.Write(suffixAt); w.Write(wideAt); w.Write(wideSuffixAt);
                w.Write(volume); w.Write(3 /* DRIVE_FIXED */); w.Write(0); w.Write(0x10); w.Write((byte)0);
                w.Write(ansi); w.Write((byte)0); w.Write((byte)0);
                w.Write(wide); w.Write((short)0); w.Write((short)0);
                // StringData: el nombre, la carpeta de trabajo, los argumentos (si hay) y el icono.
                foreach (string s in string.IsNullOrEmpty(args) ? new[] { desc, workDir, iconPath } : new[] { desc, workDir, args, iconPath }) {
                    string v = s ?? string.Empty;
                    w.Write((short)v.Length); w.Write(Encoding.Unicode.GetBytes(v));
                }
                w.Write(0);   // TerminalBlock
                w.Flush();
                Directory.CreateDirectory(Path.GetDirectoryName(lnk));   // el Escritorio de Mono puede no existir aún
                File.WriteAllBytes(lnk, ms.ToArray());
            }
        }

        // la carpeta del destino de un .lnk (la ruta local de su LinkInfo).
        public static string LinkDir(string lnk) {
            try {
                if (!File.Exists(lnk)) return null;
                byte[] b = File.ReadAllBytes(lnk);
                if (BitConverter.ToInt32(b, 0) != 0x4C) return null;
                int flags = BitConverter.ToInt32(b, 0x14), at = 0x4C;
                if ((flags & 0x01) != 0) at += 2 + BitConverter.ToUInt16(b, at);   // LinkTargetIDList
                if ((flags & 0x02) == 0 || (BitConverter.ToInt32(b, at + 8) & 1) == 0) return null;
                int head = BitConverter.ToInt32(b, at + 4);
                string path = head >= 0x24
                    ? WideZ(b, at + BitConverter.ToInt32(b, at + 0x1C)) + WideZ(b, at + BitConverter.ToInt32(b, at + 0x20))
                    : AnsiZ(b, at + BitConverter.ToInt32(b, at + 0x10)) + AnsiZ(b, at + BitConverter.ToInt32(b, at + 0x18));
                return path.Length > 0 ? Path.GetDirectoryName(path) : null;
            } catch (Exception) { return null; }
        }

        static string AnsiZ(byte[] b, int at) { int e = Array.IndexOf(b, (byte)0, at); return Encoding.Default.GetString(b, at, e - at); }
        static string WideZ(byte[] b, int at) { int e = at; while (b[e] != 0 || b[e + 1] != 0) e += 2; return Encoding.Unicode.GetString(b, at, e - at); }
    }
}
