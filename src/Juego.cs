using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AsuraInstalador {
    // Una copia del juego: la carpeta PS3_GAME (o la que la contiene) o la ISO descifrada.
    class Juego {
        public string Path, Pg, TitleId, Version, Error;
        public bool IsIso, Ok;

        // lo que va en lanzador.ini juego=: la ISO, o la carpeta que contiene PS3_GAME.
        public string ForLauncher { get { return IsIso ? Path : System.IO.Path.GetDirectoryName(Pg); } }

        public static Juego Inspect(string path) {
            Juego j = new Juego { Path = Info.Unquote(path), Version = string.Empty };
            try {
                byte[] sfo;
                if (j.Path.Length == 0 || (!File.Exists(j.Path) && !Directory.Exists(j.Path))) return j.No(L.T("no existe", "it does not exist"));
                if (File.Exists(j.Path)) {
                    j.IsIso = true;
                    sfo = Iso.Read(j.Path, "PS3_GAME", "PARAM.SFO");
                    if (sfo == null) return j.No(L.T("la ISO no tiene PS3_GAME/PARAM.SFO", "the ISO has no PS3_GAME/PARAM.SFO"));
                } else {
                    j.Pg = string.Equals(System.IO.Path.GetFileName(j.Path.TrimEnd('\\', '/')), "PS3_GAME", StringComparison.OrdinalIgnoreCase)
                        ? j.Path.TrimEnd('\\', '/') : Info.P(j.Path, "PS3_GAME");
                    if (!Directory.Exists(j.Pg)) return j.No(L.T("no hay carpeta PS3_GAME", "there is no PS3_GAME folder"));
                    string f = Info.P(j.Pg, "PARAM.SFO");
                    if (!File.Exists(f)) return j.No(L.T("falta PS3_GAME/PARAM.SFO", "PS3_GAME/PARAM.SFO is missing"));
                    sfo = File.ReadAllBytes(f);
                }
                Dictionary<string, string> keys = Sfo.Parse(sfo);
                if (keys == null || !keys.ContainsKey("TITLE_ID")) return j.No(L.T("no se puede leer PARAM.SFO", "PARAM.SFO can't be read"));
                j.TitleId = keys["TITLE_ID"];
                if (keys.ContainsKey("APP_VER")) j.Version = keys["APP_VER"];
                if (j.TitleId != Sfo.Id) return j.No(L.T("es otro juego (" + j.TitleId + "), no " + Sfo.Id, "it is another game (" + j.TitleId + "), not " + Sfo.Id));
                j.Ok = true;
            } catch (InvalidDataException) {
                return j.No(L.T("no es una imagen ISO 9660", "it is not an ISO 9660 image"));
            } catch (Exception e) {
                return j.No(L.T("no se puede leer (", "it can't be read (") + e.Message + ")");
            }
            return j;
        }

        Juego No(string why) { Ok = false; Error = why; return this; }
    }

    // La actualización 01.02 y los DLC: la carpeta BLES01227 de dev_hdd0\game.
    class Contenido {
        public bool Ok;
        public string Error, Path, Version = string.Empty;
        public int Dlc, Encrypted;

        public string Summary {
            get {
                List<string> parts = new List<string>();
                if (Version.Length > 0) parts.Add(L.T("actualización ", "update ") + Version);
                if (Dlc > 0) parts.Add(Dlc + " DLC");
                return string.Join("  ·  ", parts.ToArray());
            }
        }

        public static IEnumerable<string> Roots(string path) {
            string p = Info.Unquote(path);
            if (p.Length == 0) yield break;
            foreach (string r in new[] { p, Info.P(p, Sfo.Id), Info.P(p, "game", Sfo.Id), Info.P(p, "dev_hdd0", "game", Sfo.Id) })
                if (Directory.Exists(r)) yield return r;
        }

        public static Contenido Look(string path, string root) {
            string p = Info.Unquote(path);
            if (root != null && p.Length > 0 && !System.IO.Path.IsPathRooted(p)) p = Info.P(root, p);
            Contenido c = new Contenido { Path = p };
            bool any = false;
            foreach (string r in Roots(p)) {
                any = true;
                Contenido k = new Contenido { Path = r };
                try {
                    string sfo = Info.P(r, "PARAM.SFO");
                    Dictionary<string, string> keys = File.Exists(sfo) ? Sfo.Parse(File.ReadAllBytes(sfo)) : null;
                    if (keys != null && keys.ContainsKey("TITLE_ID") && keys["TITLE_ID"] == Sfo.Id && keys.ContainsKey("APP_VER")) k.Version = keys["APP_VER"];
                    List<string> files = new List<string>(Directory.GetFiles(r));
                    if (Directory.Exists(Info.P(r, "USRDIR"))) files.AddRange(Directory.GetFiles(Info.P(r, "USRDIR"), "*", SearchOption.AllDirectories));
                    foreach (string f in files) {
                        string ext = System.IO.Path.GetExtension(f).ToLowerInvariant();
                        if (ext != ".edat" && ext != ".sdat") continue;
                        // se usa si su versión descifrada (el mismo nombre sin .edat) está al lado.
                        if (File.Exists(f.Substring(0, f.Length - ext.Length))) k.Dlc++; else k.Encrypted++;
                    }
                } catch (Exception) { }
                if (k.Version.Length > 0 || k.Dlc > 0) { k.Ok = true; return k; }
            }
            c.Error = any ? L.T("no tiene la actualización ni DLC descifrados", "it holds neither the update nor decrypted DLC")
                          : L.T("no existe la carpeta", "the folder does not exist");
            return c;
        }
    }

    // PARAM.SFO (formato PSF): las claves y sus valores, como texto.
    static class Sfo {
        public const string Id = "BLES01227";   // el europeo, el único analizado

        public static Dictionary<string, string> Parse(byte[] b) {
            if (b == null || b.Length < 20 || b[0] != 0 || b[1] != 'P' || b[2] != 'S' || b[3] != 'F') return null;
            int keys = BitConverter.ToInt32(b, 8), data = BitConverter.ToInt32(b, 12), n = BitConverter.ToInt32(b, 16);
            Dictionary<string, string> d = new Dictionary<string, string>();
            for (int i = 0; i < n; i++) {
                int e = 20 + i * 16;
                if (e + 16 > b.Length) return null;
                int kat = keys + BitConverter.ToUInt16(b, e), fmt = BitConverter.ToUInt16(b, e + 2);
                int len = BitConverter.ToInt32(b, e + 4), dat = data + BitConverter.ToInt32(b, e + 12);
                if (kat >= b.Length || dat + len > b.Length) return null;
                int kend = Array.IndexOf(b, (byte)0, kat);
                string key = Encoding.UTF8.GetString(b, kat, (kend < 0 ? b.Length : kend) - kat);
                d[key] = fmt == 0x0404 ? BitConverter.ToUInt32(b, dat).ToString() : Encoding.UTF8.GetString(b, dat, len).TrimEnd('\0');
            }
            return d;
        }
    }

    // Lo justo de ISO 9660 para leer un archivo de la imagen: el descriptor primario
    // (sector 16) y los registros de directorio, carpeta a carpeta.
    static class Iso {
        const int Sector = 2048;

        public static byte[] Read(string iso, params string[] names) {
            using (FileStream fs = File.OpenRead(iso)) {
                byte[] pvd = At(fs, 16L * Sector, Sector);
                if (pvd == null || pvd[0] != 1 || Encoding.ASCII.GetString(pvd, 1, 5) != "CD001") throw new InvalidDataException();
                long extent = BitConverter.ToUInt32(pvd, 156 + 2); int size = BitConverter.ToInt32(pvd, 156 + 10);
                for (int i = 0; i < names.Length; i++) {
                    byte[] dir = At(fs, extent * Sector, size);
                    if (dir == null) return null;
                    bool found = false;
                    for (int at = 0; at < dir.Length; ) {
                        int len = dir[at];
                        if (len == 0) { at = (at / Sector + 1) * Sector; continue; }   // el resto del sector, vacío
                        if (at + 33 > dir.Length) break;
                        string name = Encoding.ASCII.GetString(dir, at + 33, dir[at + 32]).Split(';')[0].TrimEnd('.');
                        bool isDir = (dir[at + 25] & 2) != 0;
                        if (string.Equals(name, names[i], StringComparison.OrdinalIgnoreCase) && isDir == (i < names.Length - 1)) {
                            extent = BitConverter.ToUInt32(dir, at + 2); size = BitConverter.ToInt32(dir, at + 10);
                            found = true; break;
                        }
                        at += len;
                    }
                    if (!found) return null;
                }
                return At(fs, extent * Sector, size);
            }
        }

        static byte[] At(FileStream fs, long offset, int count) {
            if (count < 0 || offset + count > fs.Length) return null;
            byte[] b = new byte[count];
            fs.Position = offset;
            int got = 0;
            while (got < count) { int n = fs.Read(b, got, count - got); if (n <= 0) return null; got += n; }
            return b;
        }
    }
}
