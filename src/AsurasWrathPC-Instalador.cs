/*
 * Runs an installer wizard and uninstaller for a PC port of Asura's Wrath, plus console test modes
 * that print search, inspection or deletion results. Main strips an optional language pair from
 * the arguments, then dispatches on the first remaining argument. The choices are a test mode, the
 * uninstaller, a screenshot mode that saves a wizard page as a PNG, or the normal wizard guarded
 * by a named mutex. The uninstaller finds and validates the install folder and relaunches itself
 * from the temp folder if it runs from inside it. It can zip the saves first, then deletes the
 * folder while keeping user-owned content, and removes the shortcuts and the registry entry.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.Win32;

namespace AsuraInstalador
{
    static class Program
    {
        /// <summary>
        /// Marks the process DPI-aware so Windows does not bitmap-scale the forms; the DPI measured
        /// later in Main is passed to Look.Init.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        [STAThread]
        static int Main(string[] argv)
        {
            // Arguments are copied into a list so the language pair can be removed and every later
            // check can rely on args[0], e.g. "--idioma en /desinstalar X" leaves ["/desinstalar",
            // "X"] with L.Es false.
            List<string> args = new List<string>(argv);
            int li = args.IndexOf("--idioma");
            // Any value other than "en" selects Spanish; a trailing "--idioma" with no value is
            // left in the list untouched.
            if (li >= 0 && li + 1 < args.Count) { L.Es = args[li + 1] != "en"; args.RemoveRange(li, 2); }

            if (args.Count >= 2 && args[0] == "--probar-busqueda")
            {
                // The single folder given on the command line is the only search root.
                KeyValuePair<string, int>[] roots = new KeyValuePair<string, int>[] { new KeyValuePair<string, int>(args[1], 8) };
                Busqueda b = Busqueda.Run(roots);
                // Each game folder found is also checked for USRDIR\EBOOT.elf.
                foreach (string j in b.Juegos) Console.WriteLine("juego " + j + (File.Exists(Info.P(j, "USRDIR", "EBOOT.elf")) ? " (EBOOT.elf)" : ""));
                foreach (string i in b.Isos) Console.WriteLine("iso " + i);
                foreach (string r in b.Rpcs3) Console.WriteLine("rpcs3 " + r);
                foreach (string i in b.Instalados)
                {
                    Contenido c = Contenido.Look(i, null);
                    // Shows the summary plus the encrypted count only when it is nonzero, or the
                    // error when the lookup failed.
                    Console.WriteLine("instalado " + i + ": " + (c.Ok ? c.Summary + (c.Encrypted > 0 ? (", " + c.Encrypted + " cifrados") : "") : c.Error));
                }
                return 0;
            }
            if (args.Count >= 2 && args[0] == "--probar-juego")
            {
                Juego g = Juego.Inspect(args[1]);
                Console.WriteLine(g.Ok
                    ? "ok " + g.TitleId + " " + g.Version + (g.IsIso ? " iso" : (" carpeta " + g.Pg)) + " -> lanzador.ini juego=" + g.ForLauncher
                    : "no: " + g.Error);
                if (g.Ok && !g.IsIso)
                {
                    string e = Info.P(g.Pg, "USRDIR", "EBOOT.elf");
                    // Compares the EBOOT.elf hash with Info.EbootSha1; when they differ the hash
                    // is computed a second time for printing.
                    Console.WriteLine(!File.Exists(e) ? "sin EBOOT.elf" : (Info.Sha1(e) == Info.EbootSha1 ? "EBOOT.elf: el analizado" : "EBOOT.elf: otro (sha1 " + Info.Sha1(e) + ")"));
                }
                // Exit code 0 or 1 lets a script check the result.
                return g.Ok ? 0 : 1;
            }
            if (args.Count >= 2 && args[0] == "--probar-extras")
            {
                Contenido c = Contenido.Look(args[1], null);
                Console.WriteLine(c.Ok ? "ok " + c.Path + ": " + c.Summary + ", " + c.Encrypted + " cifrados" : "no: " + c.Error);
                return c.Ok ? 0 : 1;
            }
            if (args.Count >= 2 && args[0] == "--probar-extraer")
            {
                Wizard.Extract(args[1], Console.WriteLine);
                Console.WriteLine("sha1 del EBOOT.elf analizado (de setup.sh): " + Info.EbootSha1);
                return 0;
            }
            if (args.Count >= 2 && args[0] == "--probar-borrar")
            {
                List<string> kept = new List<string>();
                // This really deletes files; passing the same path as root and dir makes that
                // folder the top level where KeepDirs apply.
                Uninstaller.DeleteTree(args[1], args[1], kept);
                foreach (string k in kept) Console.WriteLine("se queda " + k);
                return 0;
            }

            // A failure here is ignored and the wizard runs without DPI awareness.
            try { SetProcessDPIAware(); }
            catch (Exception) { }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Handled before the mutex check, so uninstalling is not blocked by an open installer
            // window.
            if (args.Count >= 1 && (args[0] == "/desinstalar" || args[0] == "/uninstall"))
            {
                Uninstaller.Run(args.Count >= 2 ? args[1] : null);
                return 0;
            }

            bool first = true;
            Mutex m = null;
            // Capture mode skips the mutex, so first stays true and screenshots can be taken while
            // an installer is open.
            if (args.Count < 1 || args[0] != "--captura")
            {
                // If creating the mutex throws, first stays true and the wizard opens anyway.
                try { m = new Mutex(true, "AsurasWrathPC-instalador", out first); }
                catch (Exception) { }
            }
            if (!first)
            {
                MessageBox.Show(L.T("El instalador de Asura's Wrath ya está abierto.", "The Asura's Wrath installer is already open."), "Asura's Wrath", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return 0;
            }
            float dpi = 96f;
            // Reads the desktop DPI through the screen handle; 96 stays as the fallback.
            try { using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) { dpi = g.DpiX; } }
            catch (Exception) { }
            Look.Init(dpi);
            if (args.Count >= 2 && args[0] == "--captura")
            {
                // Layout is --captura <png> [page] [real] [extra]; a non-numeric page makes
                // int.Parse throw.
                bool real = args.Count >= 4 && args[3] == "real";
                int pagina = args.Count >= 3 ? int.Parse(args[2]) : 0;
                Wizard w = new Wizard(real);
                if (!real) w.Preview(pagina);
                System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
                t.Interval = 1500;
                bool shown = false;
                // In real mode the ticks wait while Searching, then one tick calls GoReal and
                // returns, and a later tick captures. In preview mode the first tick captures, 1.5
                // s after the window is shown.
                t.Tick += delegate
                {
                    if (real && w.Searching) return;
                    if (real && !shown) { shown = true; w.GoReal(pagina, args.Count >= 5 ? args[4] : null); return; }
                    t.Stop();
                    using (Bitmap b = new Bitmap(w.Width, w.Height))
                    {
                        // Copies the window's screen area; if that fails the form draws itself
                        // into the bitmap instead.
                        try { using (Graphics gg = Graphics.FromImage(b)) gg.CopyFromScreen(w.Location, Point.Empty, w.Size); }
                        catch (Exception) { w.DrawToBitmap(b, new Rectangle(Point.Empty, w.Size)); }
                        b.Save(args[1], System.Drawing.Imaging.ImageFormat.Png);
                    }
                    w.Hide();
                    // Ends the message loop so Application.Run returns and Main exits with 0.
                    Application.ExitThread();
                };
                w.Shown += delegate { t.Start(); };
                Application.Run(w);
                return 0;
            }
            Application.Run(new Wizard(true));
            // Keeps the mutex reachable until the wizard closes; otherwise it could be collected
            // and released, letting a second instance start.
            GC.KeepAlive(m);
            return 0;
        }
    }

    static class Uninstaller
    {
        public static void Run(string root)
        {
            if (root == null)
            {
                // The install folder comes from InstallLocation under the per-user Uninstall key,
                // falling back to the executable's folder.
                try { using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\AsurasWrathPC")) { root = k != null ? k.GetValue("InstallLocation") as string : null; } }
                catch (Exception) { }
                if (string.IsNullOrEmpty(root))
                    root = Path.GetDirectoryName(Application.ExecutablePath);
            }
            // Strips spaces, quotes and trailing backslashes, e.g. " \"C:\\Juegos\\Asura\\\" "
            // becomes C:\Juegos\Asura.
            root = root.Trim().Trim('"').TrimEnd('\\');
            // The length check rejects drive roots, since "C:\" is trimmed to "C:". On any failure
            // the stale uninstall entry is still removed.
            if (!Info.CleanPath(root) || root.Length <= 3 || !Info.IsPort(root) || !Directory.Exists(Path.Combine(root, "runtime")))
            {
                MessageBox.Show(L.T("No encuentro la instalación del port en\n" + root + "\n\nBorra su carpeta a mano.", "I can't find the port installation in\n" + root + "\n\nDelete its folder by hand."), "Asura's Wrath", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                try { Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\AsurasWrathPC", false); }
                catch (Exception) { }
                return;
            }
            string self = Application.ExecutablePath;
            // A running executable cannot delete itself. It is copied to temp and relaunched with
            // the explicit root and language; the copy lies outside root, so the relaunch passes
            // this check.
            if (self.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase))
            {
                string tmp = Path.Combine(Path.GetTempPath(), "aw-desinstalar.exe");
                File.Copy(self, tmp, true);
                Process.Start(tmp, "/desinstalar \"" + root + "\"" + (L.Es ? " --idioma es" : " --idioma en"));
                return;
            }
            if (MessageBox.Show(L.T("¿Desinstalar Asura's Wrath (port para PC)?\n\nSe borra la carpeta " + root + ", con tus opciones.\nTu copia del juego, la actualización y los DLC no se tocan (si los tienes dentro de esa carpeta, se quedan). MSYS2 (C:\\msys64) se queda: puedes quitarlo aparte.", "Uninstall Asura's Wrath (PC port)?\n\nThe folder " + root + " is deleted, with your options.\nYour copy of the game, the update and the DLC are not touched (if they are inside that folder, they stay). MSYS2 (C:\\msys64) stays: you can remove it separately."), "Asura's Wrath", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            string saves = Info.P(root, "datos", "dev_hdd0", "home", "00000001");
            // The backup is offered only when the saves folder holds at least one file.
            if (HasFiles(saves) && MessageBox.Show(L.T("¿Guardar una copia de tus partidas y trofeos en Documentos antes de borrar?", "Keep a copy of your saves and trophies in Documents before deleting?"), "Asura's Wrath", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Timestamp has minute resolution; a second run in the same minute overwrites the
                // zip because of FileMode.Create.
                string zip = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "AsurasWrath-partidas-" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".zip");
                // A failed backup aborts the whole uninstall before anything is deleted.
                try { ZipDir(saves, zip); }
                catch (Exception e)
                {
                    MessageBox.Show(L.T("No se pudo hacer la copia (no se ha borrado nada): ", "The copy could not be made (nothing was deleted): ") + e.Message, "Asura's Wrath");
                    return;
                }
                MessageBox.Show(L.T("Copia guardada en Documentos:\n", "Copy saved in Documents:\n") + Path.GetFileName(zip), "Asura's Wrath");
            }

            Thread.Sleep(800);
            List<string> kept = new List<string>();
            // An exception partway leaves a partial deletion, and the shortcuts and the registry
            // entry are kept.
            try { DeleteTree(root, root, kept); }
            catch (Exception e)
            {
                MessageBox.Show(L.T("No se pudo borrar todo (¿está el juego o el lanzador abierto?): ", "Could not delete everything (is the game or the launcher running?): ") + e.Message, "Asura's Wrath");
                return;
            }
            // The desktop shortcut is removed only if the folder Info.LinkDir returns for it is
            // inside root.
            try { if (Info.Inside(Info.LinkDir(Info.DesktopLink), root)) File.Delete(Info.DesktopLink); }
            catch (Exception) { }
            try
            {
                string lnk = Path.Combine(Info.StartMenuDir, "Asura's Wrath.lnk");
                // The Start menu folder is removed when it has no shortcut or its shortcut points
                // inside root.
                if (Directory.Exists(Info.StartMenuDir) && (!File.Exists(lnk) || Info.Inside(Info.LinkDir(lnk), root))) Directory.Delete(Info.StartMenuDir, true);
            }
            catch (Exception) { }
            try { Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\AsurasWrathPC", false); }
            catch (Exception) { }
            MessageBox.Show(L.T("Asura's Wrath (port para PC) se ha desinstalado.", "Asura's Wrath (PC port) has been uninstalled.") + (kept.Count > 0 ? L.T("\n\nSe quedan, porque son tuyos:\n", "\n\nThese stay, because they are yours:\n") + string.Join("\n", kept.ToArray()) : ""), "Asura's Wrath");
        }

        /// <summary>
        /// Any IO error counts as no files, so no backup is offered.
        /// </summary>
        private static bool HasFiles(string d) { try { return Directory.Exists(d) && Directory.GetFiles(d, "*", SearchOption.AllDirectories).Length > 0; } catch (Exception) { return false; } }

        private static void ZipDir(string dir, string zip)
        {
            using (FileStream fs = new FileStream(zip, FileMode.Create))
            using (ZipArchive a = new ZipArchive(fs, ZipArchiveMode.Create))
            {
                foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    // Entry names are relative with forward slashes, e.g. C:\r\saves\a\b.dat under
                    // C:\r\saves becomes "a/b.dat".
                    string name = f.Substring(dir.Length).TrimStart('\\', '/').Replace('\\', '/');
                    ZipArchiveEntry e = a.CreateEntry(name, CompressionLevel.Optimal);
                    using (Stream st = e.Open()) using (FileStream src = File.OpenRead(f)) src.CopyTo(st);
                }
            }
        }

        /// <summary>
        /// KeepDirs match only directly under root, in lower case; PS3_GAME is kept at any depth.
        /// </summary>
        private static readonly string[] KeepDirs = new string[] { "update", "dlc", "arte", "xbox360" };
        private static readonly string[] KeepExt = new string[] { ".iso", ".pkg", ".rap", ".edat", ".sdat", ".pup" };

        /// <summary>
        /// Depth-first deletion that records every kept path. Reparse points are removed as links
        /// without being entered. Files with a KeepExt extension are kept at any depth, and
        /// read-only flags are cleared before deleting.
        /// </summary>
        public static void DeleteTree(string root, string dir, List<string> kept)
        {
            foreach (string d in Directory.GetDirectories(dir))
            {
                string name = Path.GetFileName(d);
                if ((File.GetAttributes(d) & FileAttributes.ReparsePoint) != 0) { Directory.Delete(d); continue; }
                if ((dir == root && Array.IndexOf(KeepDirs, name.ToLowerInvariant()) >= 0) || string.Equals(name, "PS3_GAME", StringComparison.OrdinalIgnoreCase)) { kept.Add(d); continue; }
                DeleteTree(root, d, kept);
            }
            foreach (string f in Directory.GetFiles(dir))
            {
                if (Array.IndexOf(KeepExt, Path.GetExtension(f).ToLowerInvariant()) >= 0) { kept.Add(f); continue; }
                File.SetAttributes(f, FileAttributes.Normal);
                File.Delete(f);
            }
            // A folder is deleted only once empty, so folders holding kept items remain, including
            // root itself.
            if (Directory.GetFileSystemEntries(dir).Length == 0) Directory.Delete(dir);
        }
    }
}
