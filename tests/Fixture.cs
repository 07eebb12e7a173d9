/*
 * Shared helpers for the xunit tests: throwaway folders, hand-built PARAM.SFO files, a fake game
 * copy, the installer's Main run with its console output captured, reflection access to the
 * wizard's non-public members, and an STA thread for window code. A test usually takes a root from
 * Temp, fills it with Write, Sfo and Game, then runs Main or the wizard against it. Main swaps the
 * process-wide Console.Out, so the assembly turns off parallel tests and each capture stays whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AsuraInstalador {
    // Lo que comparten las pruebas: carpetas temporales, PARAM.SFO, Main y los campos del asistente.
    static class Fixture {
        /// <summary>
        /// Climbs from the test assembly's folder one parent at a time until the project file
        /// appears; if it never does, GetDirectoryName ends at null and Path.Combine throws.
        /// </summary>
        public static string Repo {
            get {
                string d = Path.GetDirectoryName(new Uri(typeof(Fixture).Assembly.CodeBase).LocalPath);   // sin la copia de xunit
                while (!File.Exists(Path.Combine(d, "AsurasWrathPC-Instalador.csproj"))) d = Path.GetDirectoryName(d);
                return d;
            }
        }

        public static string Temp() {
            // The folder name is the first eight hex digits of a new GUID. Nothing here deletes
            // these folders afterwards.
            string d = Path.Combine(Path.GetTempPath(), "aw-prueba-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(d);
            return d;
        }

        public static string Write(string file, string text = "x") {
            // Parent folders are created first, so a caller can name a deep path in one call. The
            // path is returned so it can be used inline.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        // un PARAM.SFO (PSF) con TITLE_ID y APP_VER, como los del disco y la actualización.
        public static void Sfo(string file, string title, string version) {
            // Layout: a 20-byte header, one 16-byte index entry per pair, the NUL-terminated key
            // table padded to 4, then the values. For two pairs the index is 32 bytes, so keys
            // start at 52; "APP_VER\0" and "TITLE_ID\0" take 17 bytes, padded to 20, so data
            // starts at 72.
            string[][] pairs = { new[] { "APP_VER", version }, new[] { "TITLE_ID", title } };
            MemoryStream keys = new MemoryStream(), data = new MemoryStream(), index = new MemoryStream();
            BinaryWriter ix = new BinaryWriter(index);
            foreach (string[] kv in pairs) {
                byte[] v = Encoding.UTF8.GetBytes(kv[1] + "\0");
                // The value slot is rounded up to a multiple of 4: "01.00\0" is 6 bytes, so
                // (6+3)/4*4 = 8 and two zero bytes follow it.
                int max = (v.Length + 3) / 4 * 4;
                // Entry: key offset (ushort), format 0x0204 (UTF-8 string), used length including
                // the NUL, slot length, data offset; 2+2+4+4+4 = 16 bytes.
                ix.Write((ushort)keys.Length); ix.Write((ushort)0x0204); ix.Write(v.Length); ix.Write(max); ix.Write((int)data.Length);
                byte[] k = Encoding.UTF8.GetBytes(kv[0] + "\0"); keys.Write(k, 0, k.Length);
                data.Write(v, 0, v.Length); data.Write(new byte[max - v.Length], 0, max - v.Length);
            }
            while (keys.Length % 4 != 0) keys.WriteByte(0);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (BinaryWriter w = new BinaryWriter(File.Create(file))) {
                // Magic "\0PSF" followed by version 0x101, written little-endian.
                w.Write(new byte[] { 0, (byte)'P', (byte)'S', (byte)'F' }); w.Write(0x101);
                // Key-table and data-table offsets count from the file start, past the 20-byte
                // header; the key table has already been padded to 4.
                w.Write(20 + (int)index.Length); w.Write(20 + (int)index.Length + (int)keys.Length); w.Write(pairs.Length);
                w.Write(index.ToArray()); w.Write(keys.ToArray()); w.Write(data.ToArray());
            }
        }

        // una copia del juego en carpeta: PS3_GAME/PARAM.SFO y, si se pide, el EBOOT.elf analizado.
        public static string Game(string dir, string title = "BLES01227", bool eboot = true) {
            // The version is always "01.00". The EBOOT is the repo's stub, and File.Copy throws if
            // one is already there, so eboot can't be copied twice into the same dir.
            Sfo(Path.Combine(dir, "PS3_GAME", "PARAM.SFO"), title, "01.00");
            if (eboot) {
                Directory.CreateDirectory(Path.Combine(dir, "PS3_GAME", "USRDIR"));
                File.Copy(Path.Combine(Repo, "stubs", "EBOOT.elf"), Path.Combine(dir, "PS3_GAME", "USRDIR", "EBOOT.elf"));
            }
            return dir;
        }

        // Main del instalador, como desde la línea de órdenes: el código de salida y lo impreso.
        public static int Main(out string output, params string[] args) {
            // Info only serves to reach the installer assembly; Program.Main is found as a
            // non-public static method and gets the whole args array as one argument.
            MethodInfo main = typeof(Info).Assembly.GetType("AsuraInstalador.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            TextWriter old = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            // Reflection wraps any exception from Main in a TargetInvocationException. The finally
            // puts the old writer back even then and drops "\r", so expected text is written with
            // "\n" alone.
            try { return (int)main.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(old); output = sw.ToString().Replace("\r", ""); }
        }

        public static T Field<T>(object o, string name) {
            // Only non-public instance fields of the object's own type are searched; a wrong name
            // yields null and a NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args) {
            // A wrong name or argument list makes GetMethod return null, which ends in a
            // NullReferenceException.
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        // las ventanas se hacen en un hilo STA propio, como en el programa.
        public static void Sta(Action a) {
            Exception err = null;
            // The exception is caught on the new thread because an unhandled one there would end
            // the process rather than fail the test.
            Thread t = new Thread(() => { try { a(); } catch (Exception e) { err = e; } });
            t.SetApartmentState(ApartmentState.STA);
            t.Start(); t.Join();
            // Rethrown on the calling thread with the original as inner exception, so xunit
            // reports the assertion's message.
            if (err != null) throw new Exception(err.Message, err);
        }
    }
}
