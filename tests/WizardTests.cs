/*
 * Drives the wizard's window on an STA thread: moving past the first pages with Enter and a click,
 * the feedback the folder page gives for each kind of folder, and the screenshot that --captura
 * draws of one page. The current page is read from the private page field by its ToString name.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace AsuraInstalador {
    public class WizardTests {
        /// <summary>
        /// The field is compared by its ToString name, so tests don't depend on its type.
        /// </summary>
        static string Page(Wizard w) { return Fixture.Field<object>(w, "page").ToString(); }

        [Fact]
        public void EnterAndNextStepThroughWelcomeAndNotice() {
            Fixture.Sta(() => {
                using (Wizard w = new Wizard(false)) {
                    w.Show();
                    EmberButton next = Fixture.Field<EmberButton>(w, "next");
                    // Enter on Welcome acts like Next.
                    Fixture.Call(w, "OnKeyDown", new KeyEventArgs(Keys.Return));
                    Assert.Equal("Notice", Page(w));
                    // On Notice, Next stays disabled until accept is checked.
                    Assert.False(next.Enabled);
                    Fixture.Field<CheckBox>(w, "accept").Checked = true;
                    Assert.True(next.Enabled);
                    // OnClick is protected, so it is called through reflection, just as a real
                    // click would raise it.
                    Fixture.Call(next, "OnClick", EventArgs.Empty);
                    Assert.Equal("Folder", Page(w));
                }
            });
        }

        [Fact]
        public void FolderPageAnswersEachFolder() {
            L.Es = true;
            string d = Fixture.Temp(), port = Path.Combine(d, "port");
            // A setup.sh in the folder is what makes it count as an existing install.
            Fixture.Write(Path.Combine(port, "setup.sh"));
            Fixture.Write(Path.Combine(d, "archivo"));
            Fixture.Sta(() => {
                using (Wizard w = new Wizard(false)) {
                    w.Show();
                    Fixture.Call(w, "Next"); Fixture.Call(w, "Next");
                    TextBox box = Fixture.Field<TextBox>(w, "folderBox");
                    Label info = Fixture.Field<Label>(w, "folderInfo"), tools = Fixture.Field<Label>(w, "toolsInfo");
                    EmberButton next = Fixture.Field<EmberButton>(w, "next");
                    CheckBox rebuild = Fixture.Field<CheckBox>(w, "rebuild");

                    // A space is refused and the label turns Look.Bad; an existing file is refused
                    // too.
                    box.Text = Path.Combine(d, "con espacio");
                    Assert.False(next.Enabled);
                    Assert.Equal(Look.Bad, info.ForeColor);
                    box.Text = Path.Combine(d, "archivo");
                    Assert.False(next.Enabled);
                    box.Text = Path.Combine(d, "nueva");
                    Assert.True(next.Enabled);
                    Assert.Equal("Se creará la carpeta.", info.Text);
                    box.Text = port;
                    // An existing install, but with no build/recomp output, so the rebuild box
                    // stays hidden and MSYS2 is not reported.
                    Assert.StartsWith("Ya hay una instalación aquí", info.Text);
                    Assert.False(rebuild.Visible);
                    Assert.DoesNotContain("ya está instalado", tools.Text);

                    Fixture.Write(Path.Combine(port, "build", "recomp", "ppu_1.cpp"));
                    Fixture.Write(Path.Combine(port, "build", "msys.txt"), Path.Combine(Fixture.Repo, "stubs", "msys64") + "\\");
                    // The trailing slash makes the text change, so the page looks at the folder
                    // again; it still names the same install.
                    box.Text = port + "/";
                    Assert.True(rebuild.Visible);
                    // The path is shown without the trailing backslash from msys.txt.
                    Assert.Contains("MSYS2 ya está instalado en " + Path.Combine(Fixture.Repo, "stubs", "msys64"), tools.Text);
                }
            });
        }

        [Fact]
        public void CapturaDrawsThePageWithItsStepLit() {
            string png = Path.Combine(Fixture.Temp(), "juego.png"), output;
            // Main opens a window here, so it runs inside Sta; "3" selects the fourth step,
            // counting from zero.
            Fixture.Sta(() => Assert.Equal(0, Fixture.Main(out output, "--captura", png, "3", "--idioma", "en")));
            using (Bitmap b = new Bitmap(png)) {
                // The image is 1100 by 660, each passed through Look.P.
                Assert.Equal(new Size(Look.P(1100), Look.P(660)), b.Size);
                // la raya de oro del paso en curso (Tu copia, el cuarto), y no la del primero.
                Assert.Equal(Look.Gold.ToArgb(), b.GetPixel(Look.P(2), Look.P(172 + 3 * 46 + 23)).ToArgb());
                // Each step's row is 46 apart from 172, checked 23 down at x 2: step 3 gives
                // 172+138+23 = 333, and the first step's row gives 195.
                Assert.NotEqual(Look.Gold.ToArgb(), b.GetPixel(Look.P(2), Look.P(172 + 23)).ToArgb());
            }
        }
    }
}
