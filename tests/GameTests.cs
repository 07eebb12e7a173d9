/*
 * Tests that recognise the game copy, the update and DLC folder, and the folder search. Most run
 * Main with a --probar-* switch and compare the exact printed text and the exit code; one calls
 * Juego.Inspect directly and checks each refusal message. Spanish wording comes from --idioma es
 * or from setting L.Es.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace AsuraInstalador {
    public class GameTests {
        [Fact]
        public void ProbarJuegoAcceptsTheFolderAndItsIso() {
            // game is the folder that holds PS3_GAME, not PS3_GAME itself.
            string d = Fixture.Temp(), game = Fixture.Game(Path.Combine(d, "juego"));
            string output;
            Assert.Equal(0, Fixture.Main(out output, "--probar-juego", game, "--idioma", "es"));
            // The title and version come from the SFO that Game wrote. The path shown is PS3_GAME,
            // yet lanzador.ini gets the outer folder. The second line is there only because the
            // stub EBOOT was copied.
            Assert.Equal("ok BLES01227 01.00 carpeta " + Path.Combine(game, "PS3_GAME") + " -> lanzador.ini juego=" + game + "\nEBOOT.elf: el analizado\n", output);

            string iso = Path.Combine(d, "juego.iso");
            // Builds an ISO of the same folder with genisoimage, which must be on PATH. Its exit
            // code is not checked; a failed build shows up in the next assertion.
            using (Process p = Process.Start(new ProcessStartInfo("genisoimage", "-quiet -o \"" + iso + "\" \"" + game + "\"") { UseShellExecute = false })) p.WaitForExit();
            Assert.Equal(0, Fixture.Main(out output, "--probar-juego", iso));
            // From an ISO the report shows no inner path and no EBOOT line, and lanzador.ini gets
            // the image file itself.
            Assert.Equal("ok BLES01227 01.00 iso -> lanzador.ini juego=" + iso + "\n", output);
        }

        [Fact]
        public void InspectRefusesWhatIsNotTheGame() {
            // Set directly because Inspect is called without Main, so no --idioma switch is read.
            L.Es = true;
            string d = Fixture.Temp();
            Fixture.Game(Path.Combine(d, "otro"), "BLUS30721");
            Directory.CreateDirectory(Path.Combine(d, "sin_sfo", "PS3_GAME"));
            Fixture.Write(Path.Combine(d, "roto", "PS3_GAME", "PARAM.SFO"), "basura");
            // 40000 bytes go past offset 32768, where ISO 9660 keeps its first volume descriptor,
            // so the file is long enough to hold one but holds none.
            Fixture.Write(Path.Combine(d, "nada.iso"), new string('x', 40000));
            // Each path fails at a different check. d itself holds only subfolders, so it has no
            // PS3_GAME of its own, and "roto" has an SFO whose bytes are not PSF.
            string[][] cases = {
                new[] { Path.Combine(d, "falta"), "no existe" },
                new[] { d, "no hay carpeta PS3_GAME" },
                new[] { Path.Combine(d, "sin_sfo"), "falta PS3_GAME/PARAM.SFO" },
                new[] { Path.Combine(d, "roto"), "no se puede leer PARAM.SFO" },
                new[] { Path.Combine(d, "otro"), "es otro juego (BLUS30721), no BLES01227" },
                new[] { Path.Combine(d, "nada.iso"), "no es una imagen ISO 9660" },
            };
            foreach (string[] c in cases) {
                Juego j = Juego.Inspect(c[0]);
                // The path is the assertion message, so a failure names the case.
                Assert.False(j.Ok, c[0]);
                Assert.Equal(c[1], j.Error);
            }
        }

        [Fact]
        public void ProbarExtrasFindsTheUpdateAndTheDlc() {
            string d = Fixture.Temp();
            string both = Path.Combine(d, "ambos"), pc = Path.Combine(d, "pc");
            Fixture.Sfo(Path.Combine(both, "PARAM.SFO"), "BLES01227", "01.02");
            // a.edat pairs with a and b.sdat with b, so two DLC count as decrypted; c.edat has no
            // plain file beside it and counts as encrypted.
            foreach (string f in new[] { "a.edat", "a", "b.sdat", "b", "c.edat" }) Fixture.Write(Path.Combine(both, "USRDIR", "DLC", f));
            Fixture.Write(Path.Combine(d, "dlc", "USRDIR", "x.edat")); Fixture.Write(Path.Combine(d, "dlc", "USRDIR", "x"));
            Fixture.Sfo(Path.Combine(d, "upd", "PARAM.SFO"), "BLES01227", "01.02");
            // Only under dev_hdd0/game/BLES01227 is the SFO found, and the report names that inner
            // folder rather than the one passed.
            Fixture.Sfo(Path.Combine(pc, "dev_hdd0", "game", "BLES01227", "PARAM.SFO"), "BLES01227", "01.02");
            // A lone .edat gives neither update nor decrypted DLC, so it is refused with exit code
            // 1.
            Fixture.Write(Path.Combine(d, "cifrado", "USRDIR", "z.edat"));
            string[][] cases = {
                new[] { both, "ok " + both + ": actualización 01.02  ·  2 DLC, 1 cifrados" },
                new[] { Path.Combine(d, "dlc"), "ok " + Path.Combine(d, "dlc") + ": 1 DLC, 0 cifrados" },
                new[] { Path.Combine(d, "upd"), "ok " + Path.Combine(d, "upd") + ": actualización 01.02, 0 cifrados" },
                new[] { pc, "ok " + Path.Combine(pc, "dev_hdd0", "game", "BLES01227") + ": actualización 01.02, 0 cifrados" },
                new[] { Path.Combine(d, "cifrado"), "no: no tiene la actualización ni DLC descifrados" },
                new[] { Path.Combine(d, "falta"), "no: no existe la carpeta" },
            };
            foreach (string[] c in cases) {
                string output;
                int code = Fixture.Main(out output, "--probar-extras", c[0], "--idioma", "es");
                Assert.Equal(c[1] + "\n", output);
                // Exit code 0 goes with "ok" lines and 1 with "no" lines.
                Assert.Equal(c[1].StartsWith("ok") ? 0 : 1, code);
            }
        }

        [Fact]
        public void ProbarBusquedaListsEachGoodFind() {
            string d = Fixture.Temp();
            // "con" has the stub EBOOT and "sin" doesn't; the other title and the copy under a
            // dot-named folder must not be listed.
            Fixture.Game(Path.Combine(d, "a", "Juegos", "con"));
            Fixture.Game(Path.Combine(d, "a", "Juegos", "sin"), eboot: false);
            Fixture.Game(Path.Combine(d, "a", "otro"), "BLUS30721");
            Fixture.Game(Path.Combine(d, ".oculta", "juego"));
            string emu = Path.Combine(d, "emu"), inst = Path.Combine(emu, "dev_hdd0", "game", "BLES01227");
            // rpcs3.exe marks emu as an emulator folder, and the dev_hdd0 install inside it is
            // listed with its update and lone encrypted file.
            Fixture.Write(Path.Combine(emu, "rpcs3.exe"));
            Fixture.Sfo(Path.Combine(inst, "PARAM.SFO"), "BLES01227", "01.02");
            Fixture.Write(Path.Combine(inst, "USRDIR", "d.edat"));
            string output;
            Assert.Equal(0, Fixture.Main(out output, "--probar-busqueda", d, "--idioma", "es"));
            // The trailing "\n" is trimmed first so Split gives no empty last element.
            string[] lines = output.TrimEnd('\n').Split('\n');
            Assert.Equal(new[] {
                "juego " + Path.Combine(d, "a", "Juegos", "con", "PS3_GAME") + " (EBOOT.elf)",
                "juego " + Path.Combine(d, "a", "Juegos", "sin", "PS3_GAME"),
                "rpcs3 " + emu,
                "instalado " + inst + ": actualización 01.02, 1 cifrados",
            }, lines);
        }
    }
}
