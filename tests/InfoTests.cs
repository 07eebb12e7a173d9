/*
 * Unit tests for Info's static helpers: the path check, key=value editing of ini-style files,
 * writing and reading .lnk shortcuts, the EBOOT hash, the MSYS2 location file and the previous
 * install recorded under the current user's uninstall key. Each test builds its files in a fresh
 * temp folder; the registry test removes its key when done.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace AsuraInstalador {
    public class InfoTests {
        [Fact]
        public void CleanPathTakesPlainPathsOnly() {
            // Accepted are drive letters, slashes, letters, digits, "_", "-" and "."; a space, an
            // accented letter, "&", empty text and null are refused.
            foreach (string ok in new[] { @"C:\Juegos\Port", "/tmp/port", @"D:\a_b-c.d" }) Assert.True(Info.CleanPath(ok), ok);
            foreach (string no in new[] { @"C:\Mis Juegos", @"C:\Juegos\Acción", @"C:\a&b", "", null }) Assert.False(Info.CleanPath(no), no);
        }

        [Fact]
        public void SetKeyKeepsTheOtherLines() {
            // CRLF lines with a comment and a blank line, to show neither is dropped or reordered.
            string f = Fixture.Write(Path.Combine(Fixture.Temp(), "lanzador.ini"), "# mis opciones\r\nancho=1920\r\njuego=viejo\r\n\r\nalto=1080\r\n");
            Info.SetKey(f, "juego", "/tmp/juego");
            Info.SetKey(f, "dlc", "/tmp/dlc");
            // An existing key is replaced in place, and a new one is added at the end with the
            // same CRLF ending.
            Assert.Equal("# mis opciones\r\nancho=1920\r\njuego=/tmp/juego\r\n\r\nalto=1080\r\ndlc=/tmp/dlc\r\n", File.ReadAllText(f));
            Assert.Equal("/tmp/juego", Info.ReadKey(f, "juego"));
            // A missing key and a missing file both give "", not null.
            Assert.Equal("", Info.ReadKey(f, "falta"));
            Assert.Equal("", Info.ReadKey(f + ".no", "juego"));
        }

        [Fact]
        public void ShortcutIsReadBackByLinkDir() {
            string d = Fixture.Temp(), target = Fixture.Write(Path.Combine(d, "port", "AsurasWrath.exe"));
            string lnk = Path.Combine(d, "escritorio", "Asura's Wrath.lnk");
            Info.Shortcut(lnk, target, "", Path.Combine(d, "port"), target + ",0", "Asura's Wrath");
            byte[] b = File.ReadAllBytes(lnk);
            // 0x4C is the Shell Link header size, the first field of every .lnk file.
            Assert.Equal(0x4C, b[0]);
            // Here the port folder is both the working folder and the target's folder.
            Assert.Equal(Path.Combine(d, "port"), Info.LinkDir(lnk));
            Assert.True(Info.Inside(Info.LinkDir(lnk), Path.Combine(d, "port")));
            // "por" is a string prefix of "port" but not a folder that holds it, so Inside must
            // compare whole path parts.
            Assert.False(Info.Inside(Info.LinkDir(lnk), Path.Combine(d, "por")));
            // A file that isn't a link and a missing file both give null rather than an exception.
            Assert.Null(Info.LinkDir(Fixture.Write(Path.Combine(d, "roto.lnk"), "no es un lnk")));
            Assert.Null(Info.LinkDir(Path.Combine(d, "falta.lnk")));
        }

        [Fact]
        public void EbootSha1IsTheOneSetupShNames() {
            // EbootSha1 is a fixed value, and the repo's stub EBOOT must hash to it; the fake
            // copies from Fixture.Game depend on this.
            Assert.Equal(Info.Sha1(Path.Combine(Fixture.Repo, "stubs", "EBOOT.elf")), Info.EbootSha1);
        }

        [Fact]
        public void FindMsysReadsBuildMsysTxt() {
            string root = Fixture.Temp(), msys = Path.Combine(Fixture.Repo, "stubs", "msys64");
            // No build/msys.txt under the root gives null.
            Assert.Null(Info.FindMsys(root));
            // The file's trailing backslash and CRLF must not appear in the returned path.
            Fixture.Write(Path.Combine(root, "build", "msys.txt"), msys + "\\\r\n");
            Assert.Equal(msys, Info.FindMsys(root));
        }

        [Fact]
        public void PreviousIsTheRegisteredPortFolder() {
            string port = Fixture.Temp(), other = Fixture.Temp();
            Fixture.Write(Path.Combine(port, "setup.sh"));
            const string key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\AsurasWrathPC";
            try {
                // The key is written for real under HKCU, and the finally deletes it even when an
                // assertion fails.
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key)) k.SetValue("InstallLocation", port);
                Assert.Equal(port, Info.Previous());
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key)) k.SetValue("InstallLocation", other);
                // other has no setup.sh, so the registered folder is not taken as an install.
                Assert.Null(Info.Previous());
            } finally { Registry.CurrentUser.DeleteSubKeyTree(key, false); }
        }
    }
}
