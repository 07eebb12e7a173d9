/*
 * Exercises extraction of the port files and the full install. Install drives the real Wizard on
 * an STA thread, setting its private controls, calling its private Next page by page, then pumping
 * messages until the page reads "Done" or 60 seconds pass. The install tests point build/msys.txt
 * at the stub MSYS2 in the repo and check the log, ini keys, files, registry entry and shortcuts.
 * The last test checks which paths the uninstaller keeps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace AsuraInstalador {
    public class InstallTests {
        [Fact]
        public void ExtractWritesThePortOnceThenNothing() {
            string root = Fixture.Temp(), first, second;
            // Two runs on the same root: the first must write some files, the second none.
            Assert.Equal(0, Fixture.Main(out first, "--probar-extraer", root, "--idioma", "es"));
            Assert.Equal(0, Fixture.Main(out second, "--probar-extraer", root, "--idioma", "es"));
            Match m = Regex.Match(first, @"^(\d+) archivos nuevos o cambiados en ");
            Assert.True(m.Success && int.Parse(m.Groups[1].Value) > 0, first);
            // The second run counts as unchanged exactly the files the first run wrote.
            Assert.StartsWith("0 archivos nuevos o cambiados en " + root + " (" + m.Groups[1].Value + " iguales)\n", second);
            Assert.True(Info.IsPort(root));
            // The report ends with the EBOOT hash that setup.sh names, which must equal
            // Info.EbootSha1.
            Assert.EndsWith("(de setup.sh): " + Info.EbootSha1 + "\n", second);
        }

        // el asistente de verdad, página a página, hasta el final de la instalación.
        static string Install(string root, string game, string extras = null, bool rebuild = false) {
            string failure = null;
            Fixture.Sta(() => {
                Wizard w = new Wizard(false);
                // Shown so the form and its controls have handles before their values are set.
                w.Show();
                Fixture.Field<CheckBox>(w, "accept").Checked = true;
                // The first Next leaves Welcome, the second leaves Notice, which lets through only
                // with accept checked; this lands on the folder page.
                Fixture.Call(w, "Next"); Fixture.Call(w, "Next");
                Fixture.Field<TextBox>(w, "folderBox").Text = root;
                if (rebuild) Fixture.Field<CheckBox>(w, "rebuild").Checked = true;
                Fixture.Call(w, "Next");
                Fixture.Field<TextBox>(w, "gameBox").Text = game;
                // The game page enables Next only once gameBox holds a copy that passes the
                // checks.
                Assert.True(Fixture.Field<EmberButton>(w, "next").Enabled);
                Fixture.Call(w, "Next");
                // Without extras the extras page is passed with nothing set.
                if (extras != null) { Fixture.Field<TextBox>(w, "extrasBox").Text = extras; Fixture.Field<CheckBox>(w, "useExtras").Checked = true; }
                Fixture.Call(w, "Next");
                DateTime end = DateTime.Now.AddSeconds(60);
                // The install runs after the last Next, so messages are pumped with DoEvents, 20
                // ms apart, until "Done" or the 60-second limit.
                while (Fixture.Field<object>(w, "page").ToString() != "Done" && DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                // null means success; otherwise the wizard's failure text, or "sin terminar" when
                // ok is false and no failure text was set, as after a timeout.
                failure = Fixture.Field<bool>(w, "ok") ? null : Fixture.Field<string>(w, "failure") ?? "sin terminar";
                w.Dispose();
            });
            return failure;
        }

        /// <summary>
        /// The log is read anew after each install; the DoesNotContain check after the second
        /// install relies on it being rewritten per run.
        /// </summary>
        static string Log(string root) { return File.ReadAllText(Path.Combine(root, "build", "instalar.log")); }

        [Fact]
        public void InstallBuildsThenRelinksThenRebuilds() {
            L.Es = true;
            string d = Fixture.Temp(), root = Path.Combine(d, "aw"), game = Fixture.Game(Path.Combine(d, "juego"));
            string extras = Path.Combine(d, "upd");
            Fixture.Sfo(Path.Combine(extras, "PARAM.SFO"), "BLES01227", "01.02");
            // msys.txt makes the install use the stub MSYS2 from the repo instead of a real one.
            Fixture.Write(Path.Combine(root, "build", "msys.txt"), Path.Combine(Fixture.Repo, "stubs", "msys64") + "\\\r\n");

            // The first install runs setup.sh; the update and DLC keys both take the extras
            // folder, since it was given once for both.
            Assert.Null(Install(root, game, extras));
            Assert.Contains("$ ./setup.sh", Log(root));
            Assert.Equal(game, Info.ReadKey(Path.Combine(root, "lanzador.ini"), "juego"));
            Assert.Equal(extras, Info.ReadKey(Path.Combine(root, "opciones.txt"), "actualizacion"));
            Assert.Equal(extras, Info.ReadKey(Path.Combine(root, "opciones.txt"), "dlc"));
            foreach (string f in new[] { "AsurasWrath.exe", "Desinstalar.exe", Path.Combine("datos", "EBOOT.elf") }) Assert.True(File.Exists(Path.Combine(root, f)), f);
            Assert.Equal(root, Info.Previous());
            Assert.Equal(root, Info.LinkDir(Info.DesktopLink));
            Assert.Equal(root, Info.LinkDir(Path.Combine(Info.StartMenuDir, "Asura's Wrath.lnk")));

            // Same folder without rebuild: only tools/compilar.sh runs, and setup.sh is gone from
            // the fresh log.
            Assert.Null(Install(root, game));
            Assert.Contains("$ bash tools/compilar.sh", Log(root));
            Assert.DoesNotContain("$ ./setup.sh", Log(root));

            // The rebuild box brings setup.sh back for a folder that is already built.
            Assert.Null(Install(root, game, rebuild: true));
            Assert.Contains("$ ./setup.sh", Log(root));
        }

        [Fact]
        public void FailingSetupEndsWithItsLastError() {
            L.Es = true;
            string d = Fixture.Temp(), root = Path.Combine(d, "aw"), game = Fixture.Game(Path.Combine(d, "juego"));
            Fixture.Write(Path.Combine(root, "build", "msys.txt"), Path.Combine(Fixture.Repo, "stubs", "msys64") + "\\\r\n");
            // A plain file at build/recomp stops setup.sh from making that folder; the failure
            // text is the fixed prefix plus setup.sh's error.
            Fixture.Write(Path.Combine(root, "build", "recomp"), "un archivo donde setup.sh quiere una carpeta");
            Assert.Equal("falló la compilación del port: no se pudo crear build/recomp", Install(root, game));
        }

        [Fact]
        public void DeleteTreeKeepsWhatIsTheUsers() {
            string root = Fixture.Temp();
            // Port files (setup.sh, runtime, build/recomp) mixed with things the user added or
            // supplied.
            foreach (string f in new[] { "setup.sh", "runtime/spu_aot.cpp", "update/PARAM.SFO", "dlc/a.edat", "juegos/x/PS3_GAME/PARAM.SFO",
                                         "build/recomp/ppu_1.cpp", "build/mio.iso", "tools/dlc/b.edat", "arte/x.png" })
                Fixture.Write(Path.Combine(root, f));
            // kept collects each path DeleteTree leaves in place.
            List<string> kept = new List<string>();
            Uninstaller.DeleteTree(root, root, kept);
            kept.Sort(StringComparer.Ordinal);
            // Kept entries are the topmost kept item: whole folders such as arte or
            // juegos/x/PS3_GAME, or single files such as build/mio.iso. Ordinal sorting fixes the
            // order for comparison.
            Assert.Equal(new[] { "arte", "build/mio.iso", "dlc", "juegos/x/PS3_GAME", "tools/dlc/b.edat", "update" },
                kept.ConvertAll(k => k.Substring(root.Length + 1)).ToArray());
            Assert.False(File.Exists(Path.Combine(root, "setup.sh")));
            Assert.False(Directory.Exists(Path.Combine(root, "runtime")));
            Assert.False(File.Exists(Path.Combine(root, "build", "recomp", "ppu_1.cpp")));
            // Files inside a kept folder stay, so keeping works on the whole folder.
            Assert.True(File.Exists(Path.Combine(root, "juegos", "x", "PS3_GAME", "PARAM.SFO")));
        }
    }
}
