/*
 * A borderless Windows Forms wizard that walks the user through seven pages (welcome, notice,
 * install folder, game copy, extras, install and finish), then prepares and builds the port on a
 * background thread. The constructor builds every page panel up front, and Go shows one panel at a
 * time and refreshes that page's checks. UpdateButtons enables Next from the fields those checks
 * fill: game, eboot and extras. An optional disk search runs on its own thread and, through the UI
 * thread, fills the game and extras fields unless the user has already chosen them. StartInstall
 * copies the choices into a Plan for Work, which reaches the window only through Ui (BeginInvoke)
 * for progress, log lines and the final Finish call, while OnPaint draws a cached backdrop plus
 * the step column, titles and window chrome by hand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AsuraInstalador {
    // El asistente de instalación: un formulario sin bordes (como el lanzador), con
    // la carátula de fondo y una columna de pasos a la izquierda.
    class Wizard : Form {
        /// <summary>
        /// The numeric value of each member is the step index. It indexes StepsEs/StepsEn, the rows
        /// drawn in OnPaint and hit-tested by StepRect, and comparisons such as page &lt;
        /// Page.Install. Adding or reordering members means changing both step arrays in the same
        /// order.
        /// </summary>
        enum Page { Welcome, Notice, Folder, Game, Extras, Install, Done }
        /// <summary>
        /// Seven labels, one per Page member and in the same order; OnPaint picks this array or
        /// StepsEn from L.Es.
        /// </summary>
        static readonly string[] StepsEs = { "Bienvenida", "Aviso", "Carpeta", "Tu copia", "Extras", "Instalación", "Fin" };
        static readonly string[] StepsEn = { "Welcome", "Notice", "Folder", "Your copy", "Extras", "Installing", "Finish" };

        /// <summary>
        /// Design size in unscaled units. The constructor passes both values through Look.P for the
        /// client size, while TallArt uses them unscaled for its aspect test.
        /// </summary>
        const int Wd = 1100, Ht = 660;
        /// <summary>
        /// NavW is the width of the step column, NavTop the Y of the first step row and StepH each
        /// row's height, all unscaled. StepRect multiplies them out: step 2 starts at P(172 + 2·46)
        /// = P(264).
        /// </summary>
        const int NavW = 250, NavTop = 172, StepH = 46;  // los pasos, a la izquierda

        // —— el fondo —— fondo.jpg o fondo.png de los recursos. Una carátula alta se
        // pega al borde derecho, sobre una copia emborronada de sí misma, con un
        // degradado en su borde izquierdo; una ancha se ve entera, a tamaño cubrir.
        Image art, logo;
        /// <summary>
        /// True when logo.png had an alpha channel. When it is false, OnPaint keys out near-black
        /// pixels so the logo's black background disappears.
        /// </summary>
        bool logoAlpha;
        /// <summary>
        /// Cached render of the whole window background. Backdrop rebuilds it only when the client
        /// size or the welcome/non-welcome state changes.
        /// </summary>
        Bitmap backdrop;
        /// <summary>
        /// Records which veil the cached backdrop was drawn with: light with extra gradients for
        /// the welcome page, dark for every other page.
        /// </summary>
        bool backdropWelcome;
        /// <summary>
        /// Compares the art's aspect ratio with that of the area right of the step column, 850/660
        /// ≈ 1.29 in design units. A 1000×1500 image (0.67) counts as tall and a 1920×1080 one
        /// (1.78) as wide. The result is false when there is no art.
        /// </summary>
        bool TallArt => art != null && (float)art.Width / art.Height < (Wd - NavW) / (float)Ht;
        /// <summary>
        /// Fills r with a blurred, darkened copy of img that is scaled to cover r and centred.
        /// Backdrop uses it behind tall art so the area beside the sharp image is not empty.
        /// </summary>
        static void DrawBlurred(Graphics g, Image img, Rectangle r) {
            // Cover scale: the larger of the two ratios, so the image fills r in both directions
            // and overflows in one of them.
            float s = Math.Max(r.Width / (float)img.Width, r.Height / (float)img.Height);
            // se reduce a 1/24 y se vuelve a ampliar: queda emborronada, con un velo oscuro encima
            int w = Math.Max(2, img.Width / 24), h = Math.Max(2, img.Height / 24);
            // The image is shrunk into a tiny bitmap, never smaller than 2×2 even for images under
            // 48 pixels. Stretching it back up with bilinear filtering gives the blur; for
            // example, 1200×1800 shrinks to 50×75.
            using (Bitmap small = new Bitmap(w, h)) {
                using (Graphics tg = Graphics.FromImage(small)) {
                    tg.InterpolationMode = InterpolationMode.HighQualityBilinear;
                    tg.DrawImage(img, 0, 0, w, h);
                }
                InterpolationMode m = g.InterpolationMode;
                g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                using (ImageAttributes ia = new ImageAttributes()) {
                    // TileFlipXY mirrors edge pixels when the filter samples past the small
                    // bitmap, so the stretched copy gets no dark or transparent fringe along its
                    // borders.
                    ia.SetWrapMode(WrapMode.TileFlipXY);
                    float iw = img.Width * s, ih = img.Height * s;
                    // The small bitmap is drawn into the full cover rectangle centred on r, which
                    // can extend past r. The size is rounded up so no one-pixel gap is left at the
                    // right or bottom.
                    g.DrawImage(small, new Rectangle((int)(r.X + (r.Width - iw) / 2), (int)(r.Y + (r.Height - ih) / 2),
                        (int)Math.Ceiling(iw), (int)Math.Ceiling(ih)), 0, 0, w, h, GraphicsUnit.Pixel, ia);
                }
                // Restores the caller's interpolation mode, because g belongs to Backdrop and
                // later drawing relies on the mode it set.
                g.InterpolationMode = m;
            }
            // A mostly opaque dark tint (alpha 150) over all of r, applied on top of the blur.
            using (SolidBrush tint = new SolidBrush(Color.FromArgb(150, 8, 4, 3))) g.FillRectangle(tint, r);
        }
        /// <summary>
        /// Returns the cached backdrop while it is still valid; otherwise it draws a new one in
        /// this order: the art (blurred plus sharp if tall, covered if wide, or a Look.Art image if
        /// missing), a veil, the welcome-only gradients, a shade behind the title, and then the
        /// step panel with its glow and border line. The form owns the bitmap and disposes the old
        /// one here when replacing it.
        /// </summary>
        Bitmap Backdrop() {
            bool welcome = page == Page.Welcome;
            // Cache key: welcome or not, plus the exact client size. Moving between the form pages
            // reuses the same bitmap.
            if (backdrop != null && backdropWelcome == welcome && backdrop.Width == ClientSize.Width && backdrop.Height == ClientSize.Height) return backdrop;
            if (backdrop != null) backdrop.Dispose();
            // Max(1, …) keeps the Bitmap constructor from getting a zero dimension when the client
            // area collapses.
            backdrop = new Bitmap(Math.Max(1, ClientSize.Width), Math.Max(1, ClientSize.Height));
            backdropWelcome = welcome;
            // w and h are the area right of the step column, where the art goes; panelW is the
            // column width after scaling.
            int panelW = Look.P(NavW), w = ClientSize.Width - panelW, h = ClientSize.Height;
            using (Graphics g = Graphics.FromImage(backdrop)) {
                g.Clear(Look.Ink);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                if (art != null && TallArt) {
                    // la carátula alta: emborronada de fondo y, encima, entera a toda
                    // la altura, pegada al borde derecho.
                    DrawBlurred(g, art, new Rectangle(panelW, 0, w, h));
                    // Tall art is scaled to the full height only, and the width follows. With h =
                    // 660, a 1000×1500 image becomes 440 wide, and its left edge sits at
                    // ClientSize.Width − 440.
                    float scale = (float)h / art.Height;
                    float artW = art.Width * scale;
                    float artLeft = ClientSize.Width - artW;
                    using (ImageAttributes ia = new ImageAttributes()) {
                        ia.SetWrapMode(WrapMode.TileFlipXY);
                        // The left edge is rounded and the width rounded up, so the image reaches
                        // the right edge of the window without a gap.
                        g.DrawImage(art, new Rectangle((int)Math.Round(artLeft), 0, (int)Math.Ceiling(artW), h), 0, 0, art.Width, art.Height, GraphicsUnit.Pixel, ia);
                    }
                    // su borde izquierdo se funde con el fondo: 90 px o el 20% de su ancho.
                    float fadeW = Math.Min(Look.P(90), artW * 0.20f);
                    // The fade is the smaller of 90 scaled pixels and 20% of the art width (88 px
                    // for art 440 wide). The brush rectangle starts one pixel left and is two
                    // pixels wider than the fill so the gradient's edge leaves no seam. It runs
                    // from nearly opaque at the art's left edge to transparent.
                    using (LinearGradientBrush blend = new LinearGradientBrush(new RectangleF(artLeft - 1, 0, fadeW + 2, h),
                               Color.FromArgb(235, 10, 6, 5), Color.FromArgb(0, 10, 6, 5), 0f)) g.FillRectangle(blend, artLeft - 1, 0, fadeW + 2, h);
                } else if (art != null) {
                    // una imagen ancha: a tamaño cubrir, centrada.
                    float s = Math.Max(w / (float)art.Width, h / (float)art.Height);
                    // Cover scale again. For 1920×1080 into 850×660, s = max(0.443, 0.611) =
                    // 0.611, which gives about 1173×660, centred so roughly 161 px are cropped on
                    // each side.
                    float artW = art.Width * s, artH = art.Height * s;
                    g.DrawImage(art, panelW + (w - artW) / 2, (h - artH) / 2, artW, artH);
                } else {
                    // With no art resource, the area is filled by an image from Look.Art. Its last
                    // two arguments are 66% of the area's width and 44% of its height.
                    using (Bitmap slice = Look.Art(w, h, w * 0.66f, h * 0.44f))
                        g.DrawImageUnscaled(slice, panelW, 0);
                }
                // El velo: claro en la bienvenida; más oscuro en los formularios.
                Rectangle rightArea = new Rectangle(panelW, 0, w, h);
                // Alpha 30 on the welcome page leaves the art visible; 205 on the form pages
                // darkens it so the text and fields read clearly.
                using (SolidBrush veil = new SolidBrush(Color.FromArgb(welcome ? 30 : 205, 12, 8, 7)))
                    g.FillRectangle(veil, rightArea);
                if (welcome) {
                    // en la bienvenida, se oscurece desde la columna de los pasos
                    // hacia la derecha, y la mitad de abajo.
                    Rectangle colArea = new Rectangle(panelW, 0, (int)(w * (TallArt ? 0.62f : 0.8f)), h);
                    // A horizontal fade from the column edge across 62% of the width for tall art,
                    // or 80% for wide art. It is darkest at the left, where the welcome text card
                    // sits.
                    using (LinearGradientBrush blend = new LinearGradientBrush(new Rectangle(colArea.X - 1, 0, colArea.Width + 2, h),
                               Color.FromArgb(225, 12, 8, 7), Color.FromArgb(0, 12, 8, 7), LinearGradientMode.Horizontal))
                        g.FillRectangle(blend, colArea);
                    // The bottom half gets a vertical fade that is transparent at mid-height and
                    // darkest at the bottom edge.
                    Rectangle botArea = new Rectangle(panelW, h / 2, w, h - h / 2);
                    using (LinearGradientBrush blend = new LinearGradientBrush(
                               new Rectangle(botArea.X, botArea.Y - 1, botArea.Width, botArea.Height + 2),
                               Color.FromArgb(0, 12, 8, 7), Color.FromArgb(200, 12, 8, 7), LinearGradientMode.Vertical))
                        g.FillRectangle(blend, botArea);
                }
                // arriba, detrás del título, se oscurece el borde.
                Rectangle topArea = new Rectangle(panelW, 0, w, Look.P(130));
                // Darkens a band 130 scaled pixels tall behind the page title, fading downward.
                // The brush rectangle is a pixel taller at each end than the fill so no hard line
                // shows.
                using (LinearGradientBrush blend = new LinearGradientBrush(
                           new Rectangle(topArea.X, topArea.Y - 1, topArea.Width, topArea.Height + 2),
                           Color.FromArgb(170, 12, 8, 7), Color.FromArgb(0, 12, 8, 7), LinearGradientMode.Vertical))
                    g.FillRectangle(blend, topArea);
                // el panel de los pasos, con un resplandor de fuego abajo y un filete a la derecha.
                Rectangle panel = new Rectangle(0, 0, panelW, h);
                // The step panel is filled with Look.Rail at alpha 250, almost opaque over
                // whatever the art left there.
                using (SolidBrush pb = new SolidBrush(Color.FromArgb(250, Look.Rail))) g.FillRectangle(pb, panel);
                // The glow's brush rectangle extends one pixel beyond the filled lower half at
                // each end. The tint goes from transparent at mid-height to a warm colour at the
                // bottom.
                Rectangle glow = new Rectangle(0, h / 2 - 1, panelW, h / 2 + 2);
                using (LinearGradientBrush lg = new LinearGradientBrush(glow, Color.FromArgb(0, 120, 36, 10), Color.FromArgb(70, 150, 48, 16), LinearGradientMode.Vertical)) {
                    g.FillRectangle(lg, 0, h / 2, panelW, h - h / 2);
                }
                // The pen width is at least 1, even when Look.S would scale it below that.
                using (Pen gp = new Pen(Color.FromArgb(90, Look.Gold), Math.Max(1, Look.S))) {
                    // The separator is drawn on the column's last pixel column, so it does not
                    // overlap the art area.
                    g.DrawLine(gp, panelW - 1, 0, panelW - 1, h);
                }
            }
            // The returned bitmap is still owned by the form and is reused by the next paint;
            // callers only draw it and must not dispose it.
            return backdrop;
        }

        #region Estado
        /// <summary>
        /// Current page. OnPaint, UpdateButtons, Next, Back, the search callback and OnFormClosing
        /// all read it.
        /// </summary>
        Page page = Page.Welcome;
        /// <summary>
        /// Filled by NewPage with one panel per Page; Go toggles their Visible flags.
        /// </summary>
        Dictionary<Page, Panel> pages = new Dictionary<Page, Panel>();
        /// <summary>
        /// Title drawn by OnPaint at the top right; Go sets it for each page.
        /// </summary>
        string stepTitle = string.Empty;
        /// <summary>
        /// Read once at construction. It is the default for the folder box, a source for FillGame,
        /// FillExtras and EbootCandidates, and a root for the search.
        /// </summary>
        readonly string prev = Info.Previous();
        /// <summary>
        /// Folder of the existing desktop shortcut, as Info.LinkDir reports it, or null.
        /// UpdateFolderInfo uses it to say which shortcut will be replaced.
        /// </summary>
        readonly string deskDir = Info.LinkDir(Info.DesktopLink);

        // — la búsqueda va en un hilo (barre discos: no puede congelar la pantalla). En
        //   cuanto termina, FillGame / FillExtras rellenan los apartados con lo que haya
        //   aparecido, si nadie lo ha elegido antes ——
        volatile bool searching = true;
        /// <summary>
        /// Result of the background search, set on the UI thread when the search ends. It stays
        /// null until then, and FillGame, FillExtras, UpdateSearchInfo and EbootCandidates skip it
        /// while null.
        /// </summary>
        Busqueda found;

        // — la página del juego: carpeta (PS3_GAME o la que la contiene) o la ISO descifrada ——
        EmberButton chooseElf, recheck, showLog;
        TextBox folderBox, gameBox, extrasBox, noticeBox, logBox;
        CheckBox accept, desktopLink, startLink, rebuild, useExtras, playNow;
        Label folderInfo, toolsInfo, spaceInfo, gameInfo, ebootInfo, ebootHelp, searchInfo, extrasInfo;
        Label status, percent, elapsed, doneTitle, doneText;
        EmberButton extrasBrowse;
        Bar bar;
        Juego game;                    // la copia elegida, si es válida
        string eboot;                  // el EBOOT.elf descifrado que se analiza
        string chosenElf;              // si el usuario ha elegido uno a mano
        Contenido extras;              // la actualizacion y los DLC (opcionales)
        bool extrasTouched;            // el usuario ha elegido otra carpeta de extras
        bool gameTouched;              // y lo mismo con el juego (para que la busqueda no le pise)
        bool filling;                  // estamos rellenando solos (no son elecciones del usuario)
        EmberButton back, next, cancel;
        /// <summary>
        /// Client-area point where the left button went down; MouseMove shifts the window by the
        /// offset from it.
        /// </summary>
        Point dragFrom;

        // — la instalación en un hilo —
        Thread worker;
        /// <summary>
        /// Raised by Cancel on the UI thread and read by the worker before and after each process,
        /// after downloads and in the download progress handler. It is volatile so the worker
        /// thread sees the change without a lock.
        /// </summary>
        volatile bool cancelled;
        /// <summary>
        /// The child process the worker is waiting on, or null. Cancel kills its whole process tree
        /// through taskkill.
        /// </summary>
        Process running;               // el proceso en marcha (para cancelar)
        /// <summary>
        /// Log file opened by Work. Log can run on the worker and on the output threads of a child
        /// process, so every write happens under logLock.
        /// </summary>
        StreamWriter log;
        /// <summary>
        /// Outcome written by the worker before it queues Finish; Finish and Go read it on the UI
        /// thread afterwards.
        /// </summary>
        bool ok;
        string failure;
        /// <summary>
        /// Reset when Work starts; Clock measures the elapsed time from it.
        /// </summary>
        DateTime started = DateTime.Now;

        /// <summary>
        /// Guards both the log writer and the pending buffer, which the worker, the output threads
        /// and the UI thread all touch.
        /// </summary>
        readonly object logLock = new object();
        /// <summary>
        /// Lines logged but not yet shown. Every Log call appends here and queues a UI drain. Each
        /// drain empties the whole buffer, so later queued drains often find nothing.
        /// </summary>
        readonly StringBuilder pending = new StringBuilder();
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the window and all seven pages at once, then shows the welcome page. search
        /// decides whether the background scan starts; without it, searching is cleared so the game
        /// and extras pages ask the user to choose instead of saying "searching".
        /// </summary>
        public Wizard(bool search) {
            Text = L.T("Instalar ", "Install ") + "Asura's Wrath";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Look.Ink;
            ClientSize = new Size(Look.P(Wd), Look.P(Ht));
            DoubleBuffered = true;
            // A missing or unreadable icon resource leaves the default form icon.
            try { using (Stream s = Info.Resource("asura.ico")) if (s != null) Icon = new Icon(s); }
            catch (Exception) { }
            // El fondo y el logo, de los recursos.
            foreach (string candidate in new[] { "fondo.jpg", "fondo.png" }) {
                // The first of fondo.jpg or fondo.png that loads is used. A failed load leaves art
                // null, and the loop tries the next name.
                if (art != null) break;
                // The image is copied into a new Bitmap so the resource stream can be closed. A
                // GDI+ image made with Image.FromStream otherwise needs its stream open for its
                // whole life.
                try { using (Stream s = Info.Resource(candidate)) if (s != null) using (Image raw = Image.FromStream(s)) art = new Bitmap(raw); }
                catch (Exception) { }
            }
            try {
                using (Stream s = Info.Resource("logo.png")) if (s != null) {
                    using (Image raw = Image.FromStream(s)) {
                        // Alpha is read from the raw image before copying. new Bitmap(Image)
                        // yields a 32-bit ARGB bitmap, so the source's own format is only visible
                        // here.
                        logoAlpha = Image.IsAlphaPixelFormat(raw.PixelFormat);
                        logo = new Bitmap(raw);
                    }
                }
            } catch (Exception) { }

            // x is the left edge of the content area, 44 scaled units past the step column; w
            // leaves another 44 units on the right.
            int x = Look.P(NavW + 44), w = ClientSize.Width - x - Look.P(44);
            int bw = Look.P(230), bh = Look.P(58);
            // The button row sits 40 units above the bottom. Back is moved down 8 units, which
            // centres its 42-unit height against Next's 58: (58 − 42)/2 = 8.
            int by = ClientSize.Height - Look.P(40) - bh;
            next = new EmberButton(L.T("Siguiente", "Next"), true) { Size = new Size(bw, bh), Location = new Point(ClientSize.Width - Look.P(44) - bw, by) };
            back = new EmberButton(L.T("Atrás", "Back"), false) { Size = new Size(Look.P(140), Look.P(42)), Location = new Point(next.Left - Look.P(16) - Look.P(140), by + Look.P(8)) };
            // Cancel sits inside the step column near its foot, not in the button row on the
            // right.
            cancel = new EmberButton(L.T("Cancelar", "Cancel"), false) { Size = new Size(Look.P(198), Look.P(40)), Location = new Point(Look.P(26), ClientSize.Height - Look.P(66)) };
            cancel.Click += (o, a) => Cancel();
            next.Click += (o, a) => Next();
            back.Click += (o, a) => Back();
            Controls.Add(cancel); Controls.Add(next); Controls.Add(back);

            // One rectangle shared by every page: from 110 units down to 16 units above the button
            // row, across the content width.
            Rectangle area = new Rectangle(x, Look.P(110), w, by - Look.P(126));
            // Each Build method creates its panel through NewPage and stores the controls that the
            // checks update later. All of them must exist before Go runs, because Go and
            // UpdateButtons touch fields from several pages.
            BuildWelcome(area); BuildNotice(area); BuildFolder(area); BuildGame(area);
            BuildExtras(area); BuildInstall(area); BuildDone(area);

            // Shows the welcome panel, sets its title and button states, and triggers the first
            // paint.
            Go(Page.Welcome);

            // — teclas: Esc cancela o cierra, Intro avanza (salvo en una caja de varias líneas) ——
            KeyPreview = true;
            // KeyPreview lets the form see keys before the focused control. Enter is left to
            // multiline boxes, such as the notice and the log, and only advances when Next is both
            // visible and enabled, so it cannot skip a check that Next would refuse.
            KeyDown += (s, e) => {
                if (e.KeyCode == Keys.Escape) { e.Handled = true; Cancel(); }
                else if (e.KeyCode == Keys.Return && next.Visible && next.Enabled) {
                    if (!(ActiveControl is TextBox) || !((TextBox)ActiveControl).Multiline) { e.Handled = true; Next(); }
                }
                };

            // la ventana se arrastra desde cualquier punto libre.
            MouseDown += (s, e) => { if (e.Button == MouseButtons.Left) dragFrom = e.Location; };
            // The window only follows the mouse when the press started on the form itself; presses
            // on child controls go to those controls, not to this handler.
            MouseMove += (s, e) => { if (e.Button == MouseButtons.Left) Location = new Point(Location.X + e.X - dragFrom.X, Location.Y + e.Y - dragFrom.Y); };

            // The search starts last, once every field that its callback fills already exists.
            if (search) StartSearch();
            else searching = false;
        }

        /// <summary>
        /// Adds the system menu and minimize box styles to the borderless window and a drop shadow
        /// to its window class, as the inline note says.
        /// </summary>
        protected override CreateParams CreateParams {
            get { CreateParams cp = base.CreateParams; cp.Style |= 0x000A0000 /* WS_SYSMENU | WS_MINIMIZEBOX: se minimiza desde la barra de tareas */; cp.ClassStyle |= 0x00020000 /* CS_DROPSHADOW */; return cp; }
        }
        #endregion

        #region Páginas de texto

        #region Páginas del asistente
        /// <summary>
        /// Creates a hidden, transparent panel for page p at the shared area and registers it in
        /// pages so Go can show it.
        /// </summary>
        Panel NewPage(Page p, Rectangle area) {
            Panel pn = new Panel { Location = area.Location, Size = area.Size, BackColor = Color.Transparent, Visible = false };
            pages[p] = pn;
            Controls.Add(pn);
            return pn;
        }

        /// <summary>
        /// Adds a full-width label at y, sets its height to fit the wrapped text, and moves y past
        /// it plus a gap, so successive calls stack paragraphs. For text that measures 60 px, y
        /// grows by 60 + P(4) + P(gap).
        /// </summary>
        Label Flow(Panel pn, string text, ref int y, bool dim = false, float size = 15, int gap = 14) {
            Label l = Para(pn, text, y, 10, dim, size);
            l.Height = TextRenderer.MeasureText(text, l.Font, new Size(pn.Width, 10000), TextFormatFlags.WordBreak).Height + Look.P(4);
            y += l.Height + Look.P(gap);
            return l;
        }

        /// <summary>
        /// A label as wide as the panel with a fixed height. It is used directly for status lines
        /// whose text is set later, and by Flow for paragraphs.
        /// </summary>
        Label Para(Panel pn, string text, int y, int h, bool dim = false, float size = 15) {
            Label l = new Label {
                Text = text, ForeColor = dim ? Look.Muted : Look.Ivory, BackColor = Color.Transparent,
                Font = Look.U(size), AutoSize = false, Location = new Point(0, y), Size = new Size(pn.Width, h),
                UseMnemonic = false  // el '&' del texto va literal
            };
            pn.Controls.Add(l);
            return l;
        }

        /// <summary>
        /// A gold bold heading of fixed height, as wide as the panel.
        /// </summary>
        Label Head(Panel pn, string text, int y) {
            Label l = new Label {
                Text = text, ForeColor = Look.Gold, BackColor = Color.Transparent,
                Font = Look.B(22), AutoSize = false, Location = new Point(0, y), Size = new Size(pn.Width, Look.P(30)),
                UseMnemonic = false
            };
            pn.Controls.Add(l);
            return l;
        }

        // Una caja de texto del asistente: la misma fuente y los mismos colores que el
        // resto de la aplicación.
        TextBox Field(Panel pn, int y, int w) {
            TextBox t = new TextBox {
                Location = new Point(0, y), Width = w, BackColor = Look.Panel, ForeColor = Look.Ivory,
                BorderStyle = BorderStyle.FixedSingle, Font = Look.U(15)
            };
            pn.Controls.Add(t);
            return t;
        }

        // Un EmberButton pequeño, con el ancho que se le da.
        EmberButton Small(Panel pn, string text, int x, int y, int w) {
            // Width and height go through Look.P here but the position does not, so callers pass x
            // and y already scaled and w unscaled.
            EmberButton b = new EmberButton(text, false) { Location = new Point(x, y), Size = new Size(Look.P(w), Look.P(34)) };
            pn.Controls.Add(b);
            return b;
        }

        // Una casilla del asistente.
        CheckBox Check(Panel pn, string text, int y, bool on) {
            // AutoSize lets the box widen with its text, which UpdateFolderInfo changes for the
            // desktop shortcut warning.
            CheckBox c = new CheckBox {
                Text = text, Checked = on, ForeColor = Look.Ivory, BackColor = Color.Transparent,
                Font = Look.U(15), AutoSize = true, Location = new Point(0, y), FlatStyle = FlatStyle.Standard,
                UseMnemonic = false  // el '&' del texto va literal
            };
            pn.Controls.Add(c);
            return c;
        }

        // la bienvenida: tres párrafos y, al pie, la nota del proyecto.
        void BuildWelcome(Rectangle a) {
            // The three paragraphs are first stacked from the top by Flow, then laid out again
            // against the bottom. The note is pinned to the page foot, and the paragraphs are
            // placed just above it.
            Panel p = NewPage(Page.Welcome, a);
            int y = 0;
            Flow(p, L.T("Este asistente instala el port nativo no oficial de Asura's Wrath (PS3) para Windows: sin emulador, a alta resolución, pantalla completa sin franjas negras, mando de Xbox, PlayStation o Switch, o teclado, trofeos y un lanzador con todas las opciones.",
                              "This wizard installs the unofficial native port of Asura's Wrath (PS3) for Windows: no emulator, high resolution, full screen without black bars, Xbox, PlayStation or Switch gamepad, or keyboard, trophies and a launcher with every option."), ref y);
            Flow(p, L.T("No incluye el juego: se prepara en tu equipo a partir de tu propia copia europea (BLES01227), la carpeta PS3_GAME o la ISO descifrada, con su EBOOT.elf descifrado. Si tienes la actualización 01.02 y los DLC (ya descifrados), también los usa. No hace falta ningún emulador ni el firmware de la PS3.",
                              "The game is not included: it is built on your PC from your own European copy (BLES01227), the PS3_GAME folder or the decrypted ISO, with its EBOOT.elf decrypted. If you have the 01.02 update and the DLC (already decrypted), it uses them too. No emulator and no PS3 firmware are needed."), ref y);
            Flow(p, L.T("Necesitarás conexión a Internet y unos 6 GB libres. Compilar el port lleva unos 10 minutos en un PC de 8 núcleos; la primera vez, si no tienes las herramientas de compilación (MSYS2, gratuitas), descargarlas añade otros 5 o 10. Puedes seguir usando el equipo mientras tanto.",
                              "You will need an Internet connection and about 6 GB of free space. Building the port takes about 10 minutes on an 8-core PC; the first time, if you don't have the build tools (MSYS2, free), downloading them adds another 5 to 10. You can keep using your PC meanwhile."), ref y, true, 14);
            // Nota final (fija al pie de la página; los párrafos se colocan encima).
            int noteTop = 0;
            // The note is measured with its own y counter, so the paragraphs' stacking position is
            // not affected.
            Label note = Flow(p, L.T("Proyecto de aficionados, gratuito, sin relación con Capcom, CyberConnect2 ni Sony Interactive Entertainment.",
                              "Free fan project, not affiliated with Capcom, CyberConnect2 or Sony Interactive Entertainment."), ref noteTop, true, 12, 14);
            // The note is 410 units wide beside tall art, which fills the right of the window, and
            // 560 otherwise. Its height is measured again after narrowing.
            note.Left = Look.P(20); note.Width = Look.P(TallArt ? 410 : 560);
            note.Height = TextRenderer.MeasureText(note.Text, note.Font, new Size(note.Width, 10000), TextFormatFlags.WordBreak).Height + Look.P(4);
            // Pinned 16 units above the bottom of the panel.
            note.Top = p.Height - note.Height - Look.P(16);
            // los párrafos se apilan justo encima de la nota.
            List<Control> cols = new List<Control>();
            // Every control other than the note is a paragraph.
            foreach (Control c in p.Controls) if (c != note) cols.Add(c);
            int colsH = 0;
            // Each paragraph is narrowed to at most 410 or 560 units and measured again; colsH
            // adds up their heights plus a 14-unit gap after each.
            foreach (Control c in cols) { c.Left = Look.P(20); c.Width = Math.Min(c.Width - Look.P(20), Look.P(TallArt ? 410 : 560)); c.Height = TextRenderer.MeasureText(c.Text, c.Font, new Size(c.Width, 10000), TextFormatFlags.WordBreak).Height + Look.P(4); colsH += c.Height + Look.P(14); }
            // The stack is placed to end 6 units above the note. It never starts higher than 16
            // units from the top, so when the text is taller than the space it keeps that start
            // and extends downward.
            int cy = Math.Max(Look.P(16), note.Top - Look.P(6) - colsH);
            foreach (Control c in cols) { c.Top = cy; cy += c.Height + Look.P(14); }
        }

        void BuildNotice(Rectangle a) {
            Panel p = NewPage(Page.Notice, a);
            noticeBox = new TextBox {
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical,
                BackColor = Look.Panel, ForeColor = Look.Ivory, BorderStyle = BorderStyle.FixedSingle,
                Font = Look.U(13), Location = new Point(0, 0), Size = new Size(p.Width, p.Height - Look.P(44))
            };
            string lic = string.Empty;
            try { using (Stream s = Info.Resource("LICENSE")) if (s != null) using (StreamReader r = new StreamReader(s)) lic = r.ReadToEnd(); }
            catch (Exception) { }
            // Los textos de la licencia llevan un salto de línea por cada línea del
            // archivo; se juntan en párrafos, dejando los saltos en blanco como están.
            lic = Regex.Replace(lic.Replace("\r", string.Empty), @"(?<!\n)\n(?!\n)", " ");
            noticeBox.Text = L.T("AVISO\r\n\r\nEste programa no contiene ningún archivo del juego (ni su ejecutable, ni sus vídeos, gráficos, sonidos o textos, ni imágenes oficiales) ni del firmware de la PS3, ni ninguna clave. Todo se genera en tu equipo a partir de una copia del juego que tengas legalmente, y lo que el port usa de ella se lee desde donde está.\r\n\r\nAsura's Wrath es una marca de Capcom Co., Ltd.; PlayStation y PS3, de Sony Interactive Entertainment. Este es un proyecto de aficionados, gratuito y sin ánimo de lucro, sin relación con ellas ni con CyberConnect2. No compartas tu copia del juego, tu EBOOT.elf ni el port compilado (asura.exe lleva el código del juego traducido).\r\n\r\nEl instalador descarga MSYS2 y las herramientas de compilación de sus sitios oficiales. La letra de los títulos es Protest Revolution (SIL Open Font License 1.1). Los demás componentes y sus licencias están en TERCEROS.md, en la carpeta del port.\r\n\r\nLICENCIA DEL PORT\r\n\r\n",
                                  "NOTICE\r\n\r\nThis program contains no game files (no executable, videos, graphics, sounds or text, no official artwork), no PS3 firmware files and no keys. Everything is generated on your PC from a copy of the game you legally own, and what the port uses from it is read where it is.\r\n\r\nAsura's Wrath is a trademark of Capcom Co., Ltd.; PlayStation and PS3, of Sony Interactive Entertainment. This is a free, non-profit fan project, not affiliated with them or with CyberConnect2. Do not share your copy of the game, your EBOOT.elf or the built port (asura.exe contains the translated game code).\r\n\r\nThe installer downloads MSYS2 and the build tools from their official sites. The title font is Protest Revolution (SIL Open Font License 1.1). Other components and their licenses are listed in TERCEROS.md, in the port folder.\r\n\r\nPORT LICENSE\r\n\r\n") + lic;
            // After concatenation the text mixes CRLF from the literals with bare LF from the
            // license. Turning every LF into CRLF and then collapsing CRCR gives uniform CRLF,
            // which the multiline TextBox needs to show line breaks: "\r\n" becomes "\r\r\n" and
            // then "\r\n" again.
            noticeBox.Text = noticeBox.Text.Replace("\n", "\r\n").Replace("\r\r", "\r");
            p.Controls.Add(noticeBox);
            // The accept box sits at the panel foot, below the text box, which is 44 units shorter
            // than the panel; each change re-evaluates Next.
            accept = Check(p, L.T("Acepto, y tengo una copia original del juego", "I accept, and I own an original copy of the game"), p.Height - Look.P(32), false);
            accept.CheckedChanged += (o, e) => UpdateButtons();
        }

        void BuildFolder(Rectangle a) {
            Panel p = NewPage(Page.Folder, a);
            Para(p, L.T("Carpeta de instalación", "Install folder"), Look.P(0), Look.P(24));
            folderBox = Field(p, Look.P(28), p.Width - Look.P(140));
            // A previous install location is offered first, and a fixed default otherwise.
            folderBox.Text = prev ?? @"C:\AsurasWrath";
            EmberButton browse = Small(p, L.T("Examinar…", "Browse…"), p.Width - Look.P(128), Look.P(24), 128);
            // A picked folder is kept when Info.CleanPath accepts it or Info.IsPort finds the port
            // there. Otherwise AsurasWrath at the root is suggested, using the first three
            // characters of the path, so D:\My Games becomes D:\AsurasWrath.
            browse.Click += (o, e) => {
                using (FolderBrowserDialog d = new FolderBrowserDialog {
                    Description = L.T("Carpeta del port (sin espacios ni acentos)", "Port folder (no spaces or accents)"), ShowNewFolderButton = true
                }) if (d.ShowDialog(this) == DialogResult.OK)
                    // Si el usuario señala un sitio que no se puede usar (con espacios o
                    // acentos), se le sugiere "AsurasWrath" en la raíz de esa unidad.
                    folderBox.Text = Info.CleanPath(d.SelectedPath) || Info.IsPort(d.SelectedPath) ? d.SelectedPath : Path.Combine(d.SelectedPath.Substring(0, 3), "AsurasWrath");
            };
            // The info lines start empty; UpdateFolderInfo fills them.
            folderInfo = Para(p, string.Empty, Look.P(66), Look.P(46), true, 13);
            // Every change to the text re-runs all folder checks, including the drive query and
            // the MSYS2 lookup, and then the Next gate.
            folderBox.TextChanged += (o, e) => { UpdateFolderInfo(); UpdateButtons(); };
            desktopLink = Check(p, L.T("Acceso directo en el escritorio", "Desktop shortcut"), Look.P(122), true);
            startLink = Check(p, L.T("Acceso directo en el menú Inicio", "Start menu shortcut"), Look.P(154), true);
            // Only shown when the folder already holds a compiled port; UpdateFolderInfo controls
            // that.
            rebuild = Check(p, L.T("Volver a compilar el port entero (más lento; solo si algo va mal)", "Rebuild the whole port (slower; only if something is wrong)"), Look.P(186), false);
            toolsInfo = Para(p, string.Empty, Look.P(232), Look.P(46), true, 13);
            spaceInfo = Para(p, string.Empty, Look.P(286), Look.P(46), true, 13);
            // First fill, for the default or previous folder.
            UpdateFolderInfo();
        }

        /// <summary>
        /// Rebuilds every hint on the folder page from Root: whether the path is usable and what
        /// will happen there, the desktop shortcut wording, whether the rebuild box is offered, the
        /// MSYS2 status, and the space needed against the space available.
        /// </summary>
        void UpdateFolderInfo() {
            string dir = Root; bool okFolder = Info.CleanPath(dir);
            if (!okFolder) folderInfo.Text = L.T("Sin espacios, acentos ni signos: las herramientas de compilación no los admiten (por ejemplo C:\\AsurasWrath).",
                                                   "No spaces, accents or symbols: the build tools don't accept them (for example C:\\AsurasWrath).");
            else if (Info.IsPort(dir)) folderInfo.Text = Directory.Exists(Path.Combine(dir, ".git"))
                ? L.T("Ya está el port aquí (un clon de git): se actualiza con esta versión, conservando tus partidas, trofeos y opciones.", "The port is already here (a git clone): it is updated to this version, keeping your saves, trophies and options.")
                : L.T("Ya hay una instalación aquí: se actualizará, conservando tus partidas, trofeos y opciones.", "There is an installation here: it will be updated, keeping your saves, trophies and options.");
            else if (File.Exists(dir)) folderInfo.Text = L.T("Eso es un archivo: elige una carpeta.", "That is a file: choose a folder.");
            else folderInfo.Text = L.T("Se creará la carpeta.", "The folder will be created.");
            // Red for an unusable path or an existing file, the same two cases in which
            // UpdateButtons keeps Next disabled; muted otherwise.
            folderInfo.ForeColor = okFolder && !File.Exists(dir) ? Look.Muted : Look.Bad;

            // The replacement warning only appears when the existing desktop shortcut's folder is
            // not inside the chosen folder, as Info.Inside judges it.
            string anterior = deskDir != null && !Info.Inside(deskDir, dir) ? deskDir : null;
            desktopLink.Text = anterior != null
                ? L.T("Acceso directo en el escritorio (sustituye al que abre " + anterior + ")", "Desktop shortcut (replaces the one opening " + anterior + ")")
                : L.T("Acceso directo en el escritorio", "Desktop shortcut");

            // Hiding the rebuild box also unchecks it, so a hidden tick never reaches the Plan.
            rebuild.Visible = okFolder && Info.Compiled(dir);
            if (!rebuild.Visible) rebuild.Checked = false;

            // The chosen folder is passed to Info.FindMsys only when it passes the path check;
            // otherwise null is passed.
            string msys = Info.FindMsys(okFolder ? dir : null);
            toolsInfo.Text = msys != null
                ? L.T("Herramientas de compilación: MSYS2 ya está instalado en " + msys + "; se le añade lo que falte.", "Build tools: MSYS2 is already installed in " + msys + "; whatever is missing is added.")
                : L.T("Herramientas de compilación: se descargará e instalará MSYS2 (gratuito, de msys2.org) en C:\\msys64, con el compilador Clang.", "Build tools: MSYS2 (free, from msys2.org) will be downloaded and installed in C:\\msys64, with the Clang compiler.");
            // The base estimate is 4 GB, plus 2 GB on C: when MSYS2 still has to be installed.
            string need = L.T("Espacio necesario: unos 4 GB", "Space required: about 4 GB") + (msys != null ? string.Empty : L.T(" (y unos 2 GB en C: para MSYS2)", " (plus about 2 GB on C: for MSYS2)"));
            string space = string.Empty; spaceInfo.ForeColor = Look.Muted;
            try {
                // si es una unidad normal, se dice el espacio que queda; si no, nada.
                if (dir.Length >= 2 && dir[1] == ':') {
                    // The drive letter is taken from a path of the form X:…; other paths, and any
                    // exception from the drive query, leave the availability line out.
                    DriveInfo d = new DriveInfo(dir.Substring(0, 1));
                    if (d.IsReady) {
                        space = L.T("Disponible en ", "Available on ") + dir.Substring(0, 2) + " " + Info.Gb(d.AvailableFreeSpace);
                        // The red threshold is 4 GB when MSYS2 is already present and 6 GB when it
                        // will be installed, matching the 4 + 2 GB in the estimate. A drive with 5
                        // GB free is red only in the second case.
                        if (d.AvailableFreeSpace < (msys != null ? 4000000000.0 : 6000000000.0)) spaceInfo.ForeColor = Look.Bad;
                    }
                }
            } catch (Exception) { }
            // The estimate comes first, then the availability on its own line when it is known.
            spaceInfo.Text = need + (space.Length > 0 ? "\r\n" + space : string.Empty);
        }

        // la página del juego: la copia y su EBOOT.elf descifrado.
        void BuildGame(Rectangle a) {
            Panel p = NewPage(Page.Game, a);
            Para(p, L.T("Tu copia: la carpeta PS3_GAME (o la que la contiene) o la ISO descifrada", "Your copy: the PS3_GAME folder (or the one containing it) or the decrypted ISO"), Look.P(0), Look.P(24));
            gameBox = Field(p, Look.P(28), p.Width - Look.P(232));
            EmberButton browseFolder = Small(p, L.T("Carpeta…", "Folder…"), p.Width - Look.P(220), Look.P(24), 112);
            EmberButton browseIso = Small(p, "ISO…", p.Width - Look.P(100), Look.P(24), 100);
            browseFolder.Click += (o, e) => {
                using (FolderBrowserDialog d = new FolderBrowserDialog {
                    Description = L.T("Elige la carpeta PS3_GAME de Asura's Wrath (o la que la contiene)", "Choose the Asura's Wrath PS3_GAME folder (or the one containing it)"), ShowNewFolderButton = false
                }) if (d.ShowDialog(this) == DialogResult.OK) { gameTouched = true; gameBox.Text = d.SelectedPath; }
            };
            browseIso.Click += (o, e) => {
                using (OpenFileDialog d = new OpenFileDialog {
                    Title = L.T("Elige la ISO descifrada de Asura's Wrath", "Choose the decrypted Asura's Wrath ISO"), Filter = L.T("ISO de PS3 (*.iso)|*.iso|Todos los archivos|*.*", "PS3 ISO (*.iso)|*.iso|All files|*.*")
                }) if (d.ShowDialog(this) == DialogResult.OK) { gameTouched = true; gameBox.Text = d.FileName; }
            };
            gameInfo = Para(p, string.Empty, Look.P(66), Look.P(44), true, 13);
            // Any change that does not come from FillGame marks the field as the user's, so a
            // later search result will not overwrite it. Every change inspects the copy again.
            gameBox.TextChanged += (o, e) => { if (!filling) gameTouched = true; CheckGame(); };

            Para(p, L.T("El EBOOT.elf descifrado (lo que se traduce a C++)", "The decrypted EBOOT.elf (what gets translated to C++)"), Look.P(116), Look.P(24));
            ebootInfo = Para(p, string.Empty, Look.P(144), Look.P(44), true, 13);
            ebootHelp = Para(p, string.Empty, Look.P(192), Look.P(86), true, 13);
            // These two buttons only appear while a valid copy has no matching EBOOT. CheckEboot
            // toggles them, and LayoutGame places them under the help text.
            chooseElf = Small(p, L.T("Elegir EBOOT.elf…", "Choose EBOOT.elf…"), Look.P(0), Look.P(282), 190);
            recheck = Small(p, L.T("Volver a comprobar", "Check again"), Look.P(202), Look.P(282), 190);
            // A file picked here becomes chosenElf, which EbootCandidates tries before every other
            // location.
            chooseElf.Click += (o, e) => {
                using (OpenFileDialog d = new OpenFileDialog {
                    Title = L.T("Elige el EBOOT.elf descifrado", "Choose the decrypted EBOOT.elf"), Filter = "EBOOT.elf|*.elf|" + L.T("Todos los archivos", "All files") + "|*.*"
                }) if (d.ShowDialog(this) == DialogResult.OK) { chosenElf = d.FileName; CheckEboot(); }
            };
            // Checking the copy again also runs the EBOOT search again, so a file newly placed
            // beside the game is found.
            recheck.Click += (o, e) => CheckGame();
            searchInfo = Para(p, string.Empty, Look.P(334), Look.P(60), true, 13);
        }
        #endregion

        void BuildExtras(Rectangle a) {
            Panel p = NewPage(Page.Extras, a);
            Head(p, L.T("La actualización 01.02 y los DLC (opcional)", "The 01.02 update and the DLC (optional)"), Look.P(0));
            // Starts unchecked. FillExtras ticks it when it fills a folder, and Browse ticks it
            // when the user picks one.
            useExtras = Check(p, L.T("Usarlos desde esta carpeta (el juego los lee de ahí, sin copiarlos):", "Use them from this folder (the game reads them there, without copying):"), Look.P(34), false);
            extrasBox = Field(p, Look.P(66), p.Width - Look.P(140));
            extrasBrowse = Small(p, L.T("Examinar…", "Browse…"), p.Width - Look.P(128), Look.P(62), 128);
            extrasBrowse.Click += (o, e) => {
                using (FolderBrowserDialog d = new FolderBrowserDialog {
                    Description = L.T("Elige la carpeta BLES01227 de la actualización y los DLC (la de dev_hdd0\\game, o una que la contenga)", "Choose the BLES01227 folder with the update and DLC (the one in dev_hdd0\\game, or one containing it)"), ShowNewFolderButton = false
                }) if (d.ShowDialog(this) == DialogResult.OK) { extrasTouched = true; extrasBox.Text = d.SelectedPath; useExtras.Checked = true; }
            };
            extrasInfo = Para(p, string.Empty, Look.P(104), Look.P(44), true, 13);
            Para(p, L.T("Es la carpeta BLES01227 de tu consola o de tu copia de seguridad (la de dev_hdd0\\game), con sus archivos ya descifrados; el juego la lee desde ahí, sin copiarla. También se puede añadir o cambiar luego, en la página Extras del lanzador.", "It is the BLES01227 folder from your console or your backup (the one in dev_hdd0\\game), with its files already decrypted; the game reads it there, without copying it. It can also be added or changed later, on the launcher's Extras page."), Look.P(150), Look.P(66), true, 13);
            // The same ownership rule as the game field applies here: a change from outside
            // FillExtras, to the text or to the box, marks extras as the user's.
            extrasBox.TextChanged += (o, e) => { if (!filling) extrasTouched = true; CheckExtras(); };
            useExtras.CheckedChanged += (o, e) => { if (!filling) extrasTouched = true; CheckExtras(); };
        }

        void BuildInstall(Rectangle a) {
            Panel p = NewPage(Page.Install, a);
            status = Para(p, string.Empty, Look.P(0), Look.P(26), false, 15);
            // The bar and the percent label change only through SetBar.
            bar = new Bar { Location = new Point(0, Look.P(34)), Size = new Size(p.Width - Look.P(70), Look.P(18)) };
            p.Controls.Add(bar);
            percent = new Label {
                ForeColor = Look.Gold, BackColor = Color.Transparent, Font = Look.U(15, FontStyle.Bold),
                AutoSize = false, TextAlign = ContentAlignment.MiddleRight,
                Location = new Point(p.Width - Look.P(64), Look.P(28)), Size = new Size(Look.P(64), Look.P(28))
            };
            p.Controls.Add(percent);
            elapsed = new Label {
                ForeColor = Look.Muted, BackColor = Color.Transparent, Font = Look.U(13),
                AutoSize = false, Location = new Point(0, Look.P(58)), Size = new Size(p.Width, Look.P(20))
            };
            p.Controls.Add(elapsed);
            // Monospaced text with no word wrap keeps build output in columns; Log trims the box
            // once it grows large.
            logBox = new TextBox {
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, WordWrap = false,
                BackColor = Look.Panel, ForeColor = Look.Muted, BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Consolas", 12 * Look.S, GraphicsUnit.Pixel),
                Location = new Point(0, Look.P(84)), Size = new Size(p.Width, p.Height - Look.P(84))
            };
            p.Controls.Add(logBox);
        }

        void BuildDone(Rectangle a) {
            Panel p = NewPage(Page.Done, a);
            doneTitle = Para(p, string.Empty, Look.P(0), Look.P(34), false, 20);
            doneText = Para(p, string.Empty, Look.P(44), Look.P(160), true, 15);
            // Shown only after a successful install; Finish controls it.
            playNow = Check(p, L.T("Abrir Asura's Wrath ahora", "Open Asura's Wrath now"), Look.P(214), true);
            showLog = Small(p, L.T("Ver el registro", "View the log"), Look.P(0), Look.P(254), 170);
            showLog.Visible = false;
            // Opens the log of the current Root in Notepad; a failure to start it is ignored.
            showLog.Click += (o, e) => { try { Process.Start("notepad.exe", "\"" + LogPath + "\""); } catch (Exception) { } };
        }
        #endregion

        #region La instalación
        /// <summary>
        /// The folder text without surrounding whitespace, quotes or trailing backslashes, so "
        /// "C:\AsurasWrath\" " becomes C:\AsurasWrath and C:\ becomes C:. It reads a control, so
        /// only the UI thread uses it; Work gets the value through the Plan.
        /// </summary>
        string Root { get { return folderBox.Text.Trim().Trim('"').TrimEnd('\\'); } }
        string LogPath { get { return Path.Combine(Root, "build", "instalar.log"); } }

        // lanza la búsqueda en un hilo y, al terminar, rellena los apartados que el
        // usuario no haya tocado (si su página está en pantalla) y avisa de lo encontrado.
        void StartSearch() {
            searching = true;
            // The thread body runs the scan; if the scan throws, an empty result is used so both
            // pages fall back to manual choice.
            Thread t = new Thread(() => {
                Busqueda r = null;
                try { r = Busqueda.Run(Busqueda.DefaultRoots(prev)); }
                catch (Exception) { r = new Busqueda(); }      // nada encontrado: los apartados se quedan a mano
                while (!IsHandleCreated && !IsDisposed) Thread.Sleep(100);
                // found and searching are set inside the UI delegate, so UI code never sees one
                // changed without the other.
                if (!IsDisposed) Ui(delegate { found = r; searching = false; SearchDone(); });
            }) { IsBackground = true, Priority = ThreadPriority.BelowNormal };
            t.Start();
        }

        /// <summary>
        /// Only the page on screen is filled now. The other page fills itself when Go shows it,
        /// reading found at that moment.
        /// </summary>
        void SearchDone() {
            if (page == Page.Game) FillGame();
            if (page == Page.Extras) FillExtras();
            UpdateSearchInfo();
        }

        // el recuadro de debajo del EBOOT: lo que la búsqueda ha encontrado.
        void UpdateSearchInfo() {
            // Guard for calls made before BuildGame has created the label.
            if (searchInfo == null) return;
            if (searching) { searchInfo.Text = L.T("Buscando tu copia, la actualización y los DLC en tus carpetas… (puedes elegirla tú mientras tanto)", "Looking for your copy, the update and the DLC in your folders… (you can choose it yourself meanwhile)"); return; }
            if (found == null) { searchInfo.Text = string.Empty; return; }
            List<string> parts = new List<string>();
            // Folder copies and ISOs are counted together, so one PS3_GAME folder and one ISO read
            // as "2 copies".
            int games = found.Juegos.Count + found.Isos.Count;
            if (games > 0) parts.Add(games == 1 ? L.T("1 copia del juego", "1 copy of the game") : games + L.T(" copias del juego", " copies of the game"));
            if (found.Instalados.Count > 0) parts.Add(L.T("la actualización o los DLC", "the update or the DLC"));
            searchInfo.Text = parts.Count > 0
                ? L.T("Encontrado en tu equipo: ", "Found on your PC: ") + string.Join(", ", parts.ToArray()) + "."
                : L.T("No he encontrado tu copia en las carpetas habituales: elígela con Carpeta… o ISO….", "Your copy wasn't found in the usual folders: choose it with Folder… or ISO….");
        }

        // el juego: primero el de una instalación anterior; si no, lo que haya
        // encontrado la búsqueda. Si el usuario ya ha escrito uno, solo se comprueba.
        void FillGame() {
            // A path the user entered is only checked again. An empty field is treated as
            // untouched even when gameTouched is set, so it can still be filled.
            if (gameTouched && gameBox.Text.Trim().Length > 0) { CheckGame(); return; }
            string pick = null;
            // Sources in order: lanzador.ini in the chosen folder (when the path passes the
            // check), then in the previous install. The first "juego" value that passes
            // Juego.Inspect wins, and later iterations only skip.
            foreach (string desde in new[] { (Info.CleanPath(Root) ? Root : null), prev }) {
                if (desde == null || pick != null) continue;
                string g = Info.ReadKey(Path.Combine(desde, "lanzador.ini"), "juego");
                if (g.Length > 0 && Juego.Inspect(g).Ok) pick = g;
            }
            if (pick == null && found != null) {
                // Juegos holds PS3_GAME folders, and their parent is what the field takes. Only
                // the first folder copy is used, or else the first ISO.
                if (found.Juegos.Count > 0) pick = Path.GetDirectoryName(found.Juegos[0]);   // PS3_GAME → la carpeta que lo contiene
                else if (found.Isos.Count > 0) pick = found.Isos[0];
            }
            // filling is raised around the change so the TextChanged handler does not mark it as
            // the user's choice.
            filling = true;
            // An unchanged value is left alone to avoid a redundant TextChanged; CheckGame still
            // runs below.
            if (pick != null && pick != gameBox.Text) gameBox.Text = pick;
            filling = false;
            CheckGame();
        }

        /// <summary>
        /// Clears game, then reports an empty field, or sets game only when Juego.Inspect says Ok.
        /// It always ends through CheckEboot, which updates the EBOOT lines, the layout and Next.
        /// </summary>
        void CheckGame() {
            string dir = gameBox.Text.Trim().Trim('"');
            game = null;
            if (dir.Length == 0) {
                gameInfo.Text = searching ? L.T("Buscando…", "Searching…") : L.T("Elige la carpeta del juego o su ISO.", "Choose the game folder or its ISO.");
                gameInfo.ForeColor = Look.Muted;
            } else {
                Juego j = Juego.Inspect(dir);
                if (j.Ok) {
                    game = j;
                    gameInfo.Text = "✓ Asura's Wrath " + L.T("europeo", "European") + " (BLES01227)" + (j.Version.Length > 0 ? ", " + L.T("versión ", "version ") + j.Version : string.Empty)
                        + "  ·  " + (j.IsIso ? L.T("ISO descifrada", "decrypted ISO") : L.T("carpeta del disco", "disc folder")) + "\r\n"
                        + L.T("El juego la lee desde ahí cada vez que juegas: déjala donde está.", "The game reads it there every time you play: leave it where it is.");
                    gameInfo.ForeColor = Look.Gold;
                } else {
                    gameInfo.Text = L.T("No sirve: ", "Can't be used: ") + j.Error + ".";
                    gameInfo.ForeColor = Look.Bad;
                }
            }
            CheckEboot();
        }

        // sitios donde buscar el EBOOT.elf descifrado, por orden.
        List<string> EbootCandidates() {
            // Order: the user's pick; the copy's own USRDIR, or next to the ISO and in a PS3_GAME
            // tree beside it; each root of the extras folder; the search's installed folders and
            // game folders; then the datos folders of the chosen and previous installs. Duplicates
            // can appear, and CheckEboot skips them.
            List<string> l = new List<string>();
            if (chosenElf != null) l.Add(chosenElf);
            if (game != null) {
                if (!game.IsIso) l.Add(Info.P(game.Pg, "USRDIR", "EBOOT.elf"));
                else {
                    string dir = Path.GetDirectoryName(game.Path);
                    l.Add(Info.P(dir, "EBOOT.elf"));
                    l.Add(Info.P(dir, "PS3_GAME", "USRDIR", "EBOOT.elf"));
                }
            }
            // también en la carpeta de extras.
            if (extrasBox != null && extrasBox.Text.Trim().Length > 0)
                foreach (string r in Contenido.Roots(extrasBox.Text)) l.Add(Info.P(r, "USRDIR", "EBOOT.elf"));
            if (found != null) {
                foreach (string dir in found.Instalados) l.Add(Info.P(dir, "USRDIR", "EBOOT.elf"));
                foreach (string dir in found.Juegos) l.Add(Info.P(dir, "USRDIR", "EBOOT.elf"));
            }
            if (Info.CleanPath(Root)) l.Add(Info.P(Root, "datos", "EBOOT.elf"));
            if (prev != null) { l.Add(Info.P(prev, "datos", "EBOOT.elf")); }
            return l;
        }

        /// <summary>
        /// Hashes each existing candidate with Info.Sha1 and stops at the first one equal to
        /// Info.EbootSha1. The first file that does not match is kept, so its hash can be shown to
        /// the user.
        /// </summary>
        void CheckEboot() {
            eboot = null;
            string other = null, otherSha = null;
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string f in EbootCandidates()) {
                // Paths are compared case-insensitively, as Windows paths are, so the same file
                // listed twice is hashed once.
                if (!seen.Add(f) || !File.Exists(f)) continue;
                string sha = Info.Sha1(f);
                // The first exact match ends the search, so the candidate order decides which copy
                // is used when several match.
                if (sha == Info.EbootSha1) { eboot = f; break; }   // el analizado
                if (other == null) { other = f; otherSha = sha; }
            }
            string help = L.T("El EBOOT.BIN del disco va cifrado: el port necesita su EBOOT.elf descifrado (vale también el de la actualización 01.02, que es el mismo programa). Si lo tienes en otra carpeta, elígelo con Elegir EBOOT.elf; si lo pones junto al EBOOT.BIN, pulsa Volver a comprobar.",
                               "The disc's EBOOT.BIN is encrypted: the port needs its decrypted EBOOT.elf (the 01.02 update's one works too, it is the same program). If you have it in another folder, choose it with Choose EBOOT.elf; if you put it next to EBOOT.BIN, press Check again.");
            // Three outcomes: a match; only non-matching files; or nothing at all. In the last
            // case the messages appear only once a valid copy is chosen.
            if (eboot != null) {
                ebootInfo.Text = "✓ " + eboot + "\r\n" + L.T("Es el analizado (BLES01227, disco o actualización 01.02).", "It is the analysed one (BLES01227, disc or 01.02 update).");
                ebootInfo.ForeColor = Look.Gold;
                ebootHelp.Text = string.Empty;
            } else if (other != null) {
                ebootInfo.Text = L.T("Ese EBOOT.elf no es el analizado (sha1 ", "That EBOOT.elf is not the analysed one (sha1 ") + otherSha + "):\r\n" + other;
                ebootInfo.ForeColor = Look.Bad;
                ebootHelp.Text = L.T("El port es para Asura's Wrath europeo (BLES01227): el EBOOT.BIN del disco o el de la actualización 01.02, descifrado. Si tienes otra versión o región, abre una issue en GitHub con ese sha1 (sin archivos del juego).", "The port is for the European Asura's Wrath (BLES01227): the disc's EBOOT.BIN or the 01.02 update's, decrypted. If you have another version or region, open an issue on GitHub with that sha1 (no game files).") + "\r\n" + help;
            } else {
                ebootInfo.Text = game == null ? string.Empty : L.T("Falta el EBOOT.elf descifrado.", "The decrypted EBOOT.elf is missing.");
                ebootInfo.ForeColor = Look.Bad;
                ebootHelp.Text = game == null ? string.Empty : help;
            }
            // The choose and check-again buttons show whenever a valid copy has no matching EBOOT,
            // including when a non-matching one was found.
            bool elfMissing = eboot == null && game != null;
            recheck.Visible = chooseElf.Visible = elfMissing;
            LayoutGame();
            UpdateButtons();
        }

        // La ayuda, los botones y el recuadro de la búsqueda se colocan según lo que
        // llevan escrito, sin huecos.
        void LayoutGame() {
            // An empty help label collapses to a height of 1, otherwise it is measured at its
            // width. The buttons go 6 units below it, and the search box 16 units below the
            // buttons if shown, else the help if it has text, else the EBOOT info.
            ebootHelp.Height = ebootHelp.Text.Length == 0 ? 1 : TextRenderer.MeasureText(ebootHelp.Text, ebootHelp.Font, new Size(ebootHelp.Width, 10000), TextFormatFlags.WordBreak).Height + Look.P(4);
            chooseElf.Top = recheck.Top = ebootHelp.Bottom + Look.P(6);
            int boxBottom = chooseElf.Visible ? chooseElf.Bottom : (ebootHelp.Text.Length > 0 ? ebootHelp.Bottom : ebootInfo.Bottom);
            searchInfo.Top = boxBottom + Look.P(16);
        }

        /// <summary>
        /// Fills the extras field only when the user has not touched it, then always checks it.
        /// </summary>
        void FillExtras() {
            if (!extrasTouched) {
                // Lo de una instalación anterior antes que lo encontrado por la búsqueda.
                string f = null;
                // Same two sources as FillGame: first the "actualizacion" key of opciones.txt,
                // then the port's own update and dlc folders. Each is accepted only when
                // Contenido.Look reports Ok, and the first hit stops the search.
                foreach (string desde in new[] { (Info.CleanPath(Root) ? Root : null), prev }) {
                    if (desde == null || f != null) continue;
                    string u = Info.ReadKey(Path.Combine(desde, "opciones.txt"), "actualizacion");
                    if (u.Length > 0 && Directory.Exists(u) && Contenido.Look(u, Root).Ok) f = u;
                    foreach (string r in new[] { Path.Combine(desde, "update"), Path.Combine(desde, "dlc") })
                        if (f == null && Contenido.Look(r, Root).Ok) f = r;
                }
                // Si no, de lo encontrado fuera de la carpeta del port, el de versión más
                // alta y, a igual versión, el de más DLC.
                if (f == null && found != null) {
                    Contenido best = null;
                    foreach (string dir in found.Instalados) {
                        // Folders inside the chosen install are skipped here, since the loop above
                        // already covered them. The trailing backslash keeps C:\AsurasWrath2 from
                        // counting as inside C:\AsurasWrath.
                        if (Info.CleanPath(Root) && dir.StartsWith(Root + "\\", StringComparison.OrdinalIgnoreCase)) continue;
                        Contenido c = Contenido.Look(dir, Root);
                        if (!c.Ok) continue;
                        // Versions are compared as ordinal strings, which puts 01.02 above 01.00
                        // for equal-width forms. Ties go to the folder with more DLC, and on a
                        // full tie the first one found stays.
                        if (best == null || string.CompareOrdinal(c.Version, best.Version) > 0 || (c.Version == best.Version && c.Dlc > best.Dlc)) best = c;
                    }
                    if (best != null) f = best.Path;
                }
                // As in FillGame, filling stops the change handlers from marking these values as
                // the user's, and the box is ticked together with the path.
                filling = true;
                if (f != null && f != extrasBox.Text) { extrasBox.Text = f; useExtras.Checked = true; }
                filling = false;
            }
            // Runs even when the user has touched the field, so the status line matches the
            // current text.
            CheckExtras();
        }

        void CheckExtras() {
            extras = null; string s = extrasBox.Text.Trim();
            // Both controls are re-enabled on every check.
            extrasBox.Enabled = extrasBrowse.Enabled = true;
            if (s.Length == 0) {
                extrasInfo.Text = searching ? L.T("Buscando…", "Searching…") : L.T("No los encuentro (son opcionales): sin ellos, el juego es la versión del disco, sin los DLC.", "Not found (they are optional): without them, the game is the disc version, without the DLC.");
                extrasInfo.ForeColor = Look.Muted;
            } else {
                Contenido c = Contenido.Look(s, Root);
                if (c.Ok) {
                    extras = c;
                    // The resolved path is shown when it differs from what was typed, for example
                    // when a containing folder was given.
                    extrasInfo.Text = "✓ " + c.Summary + (c.Path != s ? "  ·  " + c.Path : string.Empty);
                    extrasInfo.ForeColor = Look.Gold;
                    // Still usable, but shown in ember colour with a count of the files that stay
                    // encrypted.
                    if (c.Encrypted > 0) {
                        extrasInfo.Text += "\r\n" + (c.Encrypted == 1
                            ? L.T("1 archivo sigue cifrado: el juego no lo usa (le falta su versión descifrada al lado).", "1 file is still encrypted: the game won't use it (its decrypted version is missing next to it).")
                            : String.Format(L.T("{0} archivos siguen cifrados: el juego no los usa (les falta su versión descifrada al lado).", "{0} files are still encrypted: the game won't use them (their decrypted version is missing next to them)."), c.Encrypted));
                        extrasInfo.ForeColor = Look.Ember;
                    }
                } else {
                    extrasInfo.Text = L.T("No sirve: ", "Can't be used: ") + c.Error + ".";
                    // An unusable folder is red only when the box is ticked, which is also the
                    // only case in which UpdateButtons blocks Next.
                    extrasInfo.ForeColor = useExtras.Checked ? Look.Bad : Look.Muted;
                }
            }
            UpdateButtons();
        }
        #endregion

        #region La navegación entre pasos

        /// <summary>
        /// Switches the visible panel and runs that page's refresh: folder hints, game fill plus
        /// search text, or extras fill. Then it sets Next's label, the visibility of Back, Next and
        /// Cancel, and the Next gate, and repaints everything.
        /// </summary>
        void Go(Page p) {
            page = p;
            foreach (KeyValuePair<Page, Panel> kv in pages) kv.Value.Visible = (kv.Key == p);
            switch (p) {
                case Page.Welcome: stepTitle = L.T("Bienvenido", "Welcome"); break;
                case Page.Notice: stepTitle = L.T("Aviso y licencia", "Notice and license"); break;
                case Page.Folder: stepTitle = L.T("Dónde instalarlo", "Where to install"); UpdateFolderInfo(); break;
                case Page.Game: stepTitle = L.T("Tu copia del juego", "Your copy of the game"); FillGame(); UpdateSearchInfo(); break;
                case Page.Extras: stepTitle = L.T("Actualización y DLC", "Update and DLC"); FillExtras(); break;
                case Page.Install: stepTitle = L.T("Instalando", "Installing"); break;
                // The title depends on ok, so Finish must set ok before it calls Go(Page.Done).
                case Page.Done: stepTitle = ok ? L.T("Listo", "Done") : L.T("No se pudo terminar", "Could not finish"); break;
            }
            next.Text = p == Page.Extras ? L.T("Instalar", "Install") : p == Page.Done ? L.T("Terminar", "Finish") : L.T("Siguiente", "Next");
            // Back exists only on the four form pages; from the install and finish pages there is
            // no way back.
            back.Visible = (p == Page.Notice || p == Page.Folder || p == Page.Game || p == Page.Extras);
            next.Visible = !(p == Page.Install);
            cancel.Visible = !(p == Page.Done);
            UpdateButtons();
            // Invalidate(true) also repaints the child controls, whose transparent backgrounds
            // then show the new backdrop and step column.
            Invalidate(true);
        }

        /// <summary>
        /// Each page sets its own gate: the notice needs acceptance; the folder a clean path that
        /// is not a file; the game both a valid copy and the matching EBOOT; the extras either an
        /// unticked box or a valid folder. Install always disables Next.
        /// </summary>
        void UpdateButtons() {
            // Control events fire during construction, before next or folderBox exist.
            if (next == null || folderBox == null) return;
            bool canGo = true;
            if (page == Page.Notice) canGo = accept.Checked;
            if (page == Page.Folder) canGo = Info.CleanPath(Root) && !File.Exists(Root);
            if (page == Page.Game) canGo = (game != null && eboot != null);
            if (page == Page.Extras) canGo = (!useExtras.Checked || extras != null);
            if (page == Page.Install) canGo = false;
            next.Enabled = canGo;
        }

        void Next() {
            switch (page) {
                case Page.Welcome: Go(Page.Notice); break;
                case Page.Notice: Go(Page.Folder); break;
                case Page.Folder: Go(Page.Game); break;
                case Page.Game: Go(Page.Extras); break;
                // Go runs first so the install page is showing before StartInstall reads the
                // fields into the Plan.
                case Page.Extras: Go(Page.Install); StartInstall(); break;
                case Page.Done:
                    // After success with the box ticked, launches the port's executable from Root,
                    // or Jugar.cmd when it is missing. A failed launch is ignored, and the window
                    // closes either way.
                    if (ok && playNow.Checked) {
                        // el ejecutable del port; si no está, el Jugar.cmd.
                        string exe = Path.Combine(Root, "AsurasWrath.exe");
                        try {
                            if (File.Exists(exe)) Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = Root });
                            else Process.Start(new ProcessStartInfo(Path.Combine(Root, "Jugar.cmd")) { WorkingDirectory = Root });
                        } catch (Exception) { }
                    }
                    Close(); break;
            }
        }

        void Back() {
            if (page == Page.Notice) Go(Page.Welcome);
            else if (page == Page.Folder) Go(Page.Notice);
            else if (page == Page.Game) Go(Page.Folder);
            else if (page == Page.Extras) Go(Page.Game);
        }

        /// <summary>
        /// Outside the install, cancel simply closes. During it, the user must confirm; then
        /// cancelled is raised and the current process tree is killed, and the worker ends through
        /// Finish at its next check.
        /// </summary>
        void Cancel() {
            if (page != Page.Install) { Close(); return; }
            if (MessageBox.Show(this, L.T("¿Cancelar la instalación? Puedes volver a abrir el instalador más tarde: seguirá donde lo dejó.", "Cancel the installation? You can run the installer again later: it picks up where it left off."), "Asura's Wrath", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            cancelled = true;
            // running is read once into a local because the worker may set it to null at any
            // moment.
            Process proc = running;
            if (proc != null) { try { Process.Start(new ProcessStartInfo("taskkill.exe", "/T /F /PID " + proc.Id) { CreateNoWindow = true, UseShellExecute = false }); } catch (Exception) { } }
        }

        /// <summary>
        /// Closing during the install, for example from the taskbar, is turned into the cancel
        /// prompt. The window can only close after the worker ends and Finish has moved to the
        /// finish page.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            if (page == Page.Install && worker != null && worker.IsAlive) { e.Cancel = true; Cancel(); }
            base.OnFormClosing(e);
        }
        #endregion

        #region Dibujo

        /// <summary>
        /// Painting is skipped when the window is minimized or too small for the layout.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            if (WindowState == FormWindowState.Minimized || ClientSize.Width <= Look.P(NavW) + 2 || ClientSize.Height < Look.P(140)) return;
            Graphics g = e.Graphics;
            // The cached backdrop covers the whole client area; everything else is drawn on top of
            // it on each paint.
            g.DrawImageUnscaled(Backdrop(), 0, 0);
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // la bienvenida: los textos de la izquierda llevan detrás una tarjeta
            // oscura con el borde de oro.
            Panel wel;
            // The welcome card is the union of all welcome controls' bounds in form coordinates,
            // inflated by 20×16 units and drawn as a rounded, semi-opaque dark box with a faint
            // gold outline.
            if (page == Page.Welcome && pages.TryGetValue(Page.Welcome, out wel) && wel.Controls.Count > 0) {
                Rectangle box = Rectangle.Empty;
                foreach (Control c in wel.Controls) {
                    Rectangle r = new Rectangle(wel.Left + c.Left, wel.Top + c.Top, c.Width, c.Height);
                    box = box.IsEmpty ? r : Rectangle.Union(box, r);
                }
                box.Inflate(Look.P(20), Look.P(16));
                using (GraphicsPath path = Look.Round(box, Look.P(8))) {
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(178, 12, 8, 7))) g.FillPath(b, path);
                    using (Pen pen = new Pen(Color.FromArgb(60, Look.Gold), Math.Max(1, Look.S))) g.DrawPath(pen, path);
                }
            }

            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

            // la columna de la izquierda: el logo por arriba y, debajo, un filete y los pasos
            int panelW = Look.P(NavW);
            if (logo != null) {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // The logo is scaled to fit the column width minus 26 units, and at most 100 units
                // high. A 500×200 logo in a 250-unit column at scale 1 gets min(224/500, 100/200)
                // = 0.448, which draws it at about 224×90.
                float s = Math.Min((panelW - Look.P(26)) / (float)logo.Width, Look.P(100) / (float)logo.Height);
                float lw = logo.Width * s, lh = logo.Height * s;
                float lx = (panelW - lw) / 2, ly = Look.P(14);   // anclado arriba
                using (ImageAttributes ia = new ImageAttributes()) {  // sin alfa, el negro se vuelve transparente
                    // Without alpha, pixels from pure black up to RGB 14,14,14 are drawn
                    // transparent.
                    if (!logoAlpha) ia.SetColorKey(Color.FromArgb(0, 0, 0), Color.FromArgb(14, 14, 14));
                    g.DrawImage(logo, new Rectangle((int)lx, (int)ly, (int)lw, (int)lh), 0, 0, logo.Width, logo.Height, GraphicsUnit.Pixel, ia);
                }
                // el «PC» brillante, en la esquina de abajo a la derecha del logo.
                RectangleF pcBox = Look.TextBounds("PC", 38);
                // The text's own bounds are subtracted, so the glyphs themselves, not their layout
                // box, end at 96.5% of the logo width and 6 units above its bottom.
                Look.Glowing(g, "PC", lx + lw * 0.965f - pcBox.Right, ly + lh - Look.P(6) - pcBox.Top, 38, Color.FromArgb(214, 10, 44));
            } else {
                // Without a logo, the title is drawn as text in two lines with a subtitle under
                // it.
                Look.Title(g, "Asura's", Look.P(24), Look.P(22), 52);
                Look.Title(g, "Wrath", Look.P(24), Look.P(76), 52);
            }
            if (logo == null) using (Font f = Look.U(13)) using (SolidBrush b = new SolidBrush(Look.GoldDim))
                g.DrawString(L.T("Instalador del port para PC", "PC port installer"), f, b, Look.P(27), Look.P(138));
            using (Pen pen = new Pen(Color.FromArgb(60, Look.Gold), Math.Max(1, Look.S))) {
                g.DrawLine(pen, Look.P(26), Look.P(164), panelW - Look.P(26), Look.P(164));
            }

            string[] steps = L.Es ? StepsEs : StepsEn;
            using (Font f = Look.B(23)) {
                using (StringFormat sf = new StringFormat { LineAlignment = StringAlignment.Center, FormatFlags = StringFormatFlags.NoWrap }) {
                    for (int i = 0; i < steps.Length; i++) {
                        Rectangle row = StepRect(i);
                        // Steps before the current page count as done and get a check mark; the
                        // current one gets a gradient and a gold bar on the left; later ones are
                        // drawn faint.
                        bool cur = (i == (int)page), done = (i < (int)page);
                        if (cur) {
                            using (LinearGradientBrush hl = new LinearGradientBrush(new Rectangle(row.X - 1, row.Y, row.Width + 2, row.Height), Color.FromArgb(70, Look.Ember), Color.FromArgb(0, Look.Ember), LinearGradientMode.Horizontal))
                                g.FillRectangle(hl, row);
                            using (SolidBrush barb = new SolidBrush(Look.Gold)) g.FillRectangle(barb, 0, row.Y + Look.P(8), Look.P(4), row.Height - Look.P(16));
                        }
                        // Gold for the current step, solid light grey for done steps, the same
                        // grey at alpha 110 for later ones.
                        Color col = cur ? Look.Gold : (done ? Color.FromArgb(220, 212, 204) : Color.FromArgb(110, 220, 212, 204));
                        using (SolidBrush b = new SolidBrush(col))
                            g.DrawString(steps[i], f, b, new RectangleF(row.X + Look.P(28), row.Y, row.Width - Look.P(70), row.Height), sf);
                        if (done) {   // palomita a la derecha del nombre
                            using (Pen pen = new Pen(Color.FromArgb(210, Look.Gold), 2f * Look.S) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round }) {
                                // The check mark sits 40 units in from the row's right edge,
                                // vertically centred.
                                float x = row.Right - Look.P(40), y = row.Y + row.Height / 2f;
                                g.DrawLines(pen, new PointF[] { new PointF(x - Look.P(6), y), new PointF(x - Look.P(1), y + Look.P(5)), new PointF(x + Look.P(8), y - Look.P(5)) });
                            }
                        }
                    }
                    using (Font v = Look.U(13)) using (SolidBrush b = new SolidBrush(Color.FromArgb(150, Look.Muted)))
                        g.DrawString(L.T("Versión ", "Version ") + "1.0", v, b, Look.P(28), ClientSize.Height - Look.P(96));
                }
            }

            // el título de la página, arriba a la derecha, con un filete debajo
            using (Font big = Look.B(40)) using (SolidBrush b = new SolidBrush(Look.Silver))
                g.DrawString(stepTitle, big, b, panelW + Look.P(42), Look.P(30));
            using (Pen pen = new Pen(Color.FromArgb(70, Look.Gold), Math.Max(1, Look.S)))
                g.DrawLine(pen, panelW + Look.P(44), Look.P(92), ClientSize.Width - Look.P(44), Look.P(92));

            if (page != Page.Install) using (Font f = Look.U(13)) using (SolidBrush b = new SolidBrush(Color.FromArgb(160, Look.Muted)))
                g.DrawString(page == Page.Done ? L.T("Intro: terminar", "Enter: finish") : L.T("Intro: seguir · Esc: cancelar", "Enter: next · Esc: cancel"), f, b, panelW + Look.P(44), ClientSize.Height - Look.P(64));

            using (Pen pen = new Pen(Color.FromArgb(110, Look.Gold), Math.Max(1, Look.S))) g.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            // el aspa de cerrar y la raya de minimizar, arriba a la derecha.
            using (Pen pen = new Pen(Look.Muted, 1.4f * Look.S)) {
                // The close cross and minimize dash are only drawn here; OnMouseClick hit-tests
                // the same corner.
                float qx = ClientSize.Width - Look.P(30), qy = Look.P(22);
                g.DrawLine(pen, qx - Look.P(5), qy - Look.P(5), qx + Look.P(5), qy + Look.P(5));
                g.DrawLine(pen, qx - Look.P(5), qy + Look.P(5), qx + Look.P(5), qy - Look.P(5));
                g.DrawLine(pen, qx - Look.P(42), qy, qx - Look.P(30), qy);
            }
        }

        /// <summary>
        /// In the top 40 units, the right 44 units act as close (through Cancel, so during the
        /// install it asks first) and the next 36 as minimize. Elsewhere, before the install,
        /// clicking a finished step jumps back to it.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e) {
            // el aspa y el minimizar, como en el lanzador
            if (e.Y < Look.P(40) && e.X > ClientSize.Width - Look.P(44)) Cancel();
            else if (e.Y < Look.P(40) && e.X > ClientSize.Width - Look.P(80)) WindowState = FormWindowState.Minimized;
            else if (page < Page.Install) {
                // Only indices below the current page are tested, so a click cannot skip ahead
                // past a check.
                for (int i = 0; i < (int)page; i++) {          // solo se puede volver atrás
                    if (StepRect(i).Contains(e.Location)) { Go((Page)i); break; }
                }
            }
            base.OnMouseClick(e);
        }

        /// <summary>
        /// Row i of the step column in form coordinates; the same rectangle is used for drawing and
        /// hit-testing.
        /// </summary>
        Rectangle StepRect(int i) { return new Rectangle(0, Look.P(NavTop + i * StepH), Look.P(NavW), Look.P(StepH)); }
        #endregion

        #region La instalación propiamente dicha
        // La barra avanza sola despacio hacia el tope de la fase en curso, y salta con
        // las marcas de pasos y las líneas de ninja de la compilación.
        void StartInstall() {
            // Clears any earlier cancel and locks Next before the worker starts.
            cancelled = false;
            next.Enabled = false;
            // Timer on the UI thread, every 500 ms: it updates the elapsed time and moves the bar
            // 0.6% of the remaining gap toward creepTo, so it slows as it gets closer. From 0.30
            // toward 0.50, one tick adds 0.0012.
            creep = new System.Windows.Forms.Timer { Interval = 500 };
            DateTime t0 = DateTime.Now;
            creep.Tick += (o, a) => {
                TimeSpan t = DateTime.Now - t0;
                elapsed.Text = L.T("Tiempo: ", "Time: ") + ((int)t.TotalMinutes) + ":" + t.Seconds.ToString("00") + L.T("  ·  puedes seguir usando el equipo", "  ·  you can keep using your PC");
                if (progressNow < creepTo) SetBar(progressNow + (creepTo - progressNow) * 0.006f);
            };
            creep.Start();

            // Everything the worker needs is copied here on the UI thread, so Work reads no
            // controls. game is not null here because Next on the game page required it.
            Plan plan = new Plan {
                Root = Root, GameForLauncher = game.ForLauncher, Eboot = eboot,
                Extras = (useExtras.Checked && extras != null) ? extras.Path : null,
                Desk = desktopLink.Checked, Start = startLink.Checked, Rebuild = rebuild.Checked
            };
            // A background thread does not keep the process running if the window goes away.
            worker = new Thread(() => Work(plan)) { IsBackground = true };
            worker.Start();
        }

        /// <summary>
        /// progressNow is only written here, on the UI thread. The percent is truncated, so 0.629
        /// shows "62 %".
        /// </summary>
        void SetBar(float v) { progressNow = v; bar.Value = v; bar.Invalidate(); percent.Text = (int)(v * 100) + " %"; }
        /// <summary>
        /// Posts the action to the UI thread without waiting when the handle exists, and runs it
        /// inline otherwise. Exceptions from posting, such as on a disposed form, are swallowed.
        /// </summary>
        void Ui(Action a) { try { if (IsHandleCreated) BeginInvoke(a); else a(); } catch (Exception) { } }

        /// <summary>
        /// Carries a message meant for the user. Work keeps it as it is, while other exceptions are
        /// reported as "cancelled" when cancelled is set.
        /// </summary>
        class InstallError : Exception { public InstallError(string m) : base(m) { } }

        /// <summary>
        /// Always throws, so nothing after a Fail call runs.
        /// </summary>
        static void Fail(string why) { throw new InstallError(why); }

        /// <summary>
        /// m:ss since started, such as 9:41. Minutes keep counting past an hour instead of
        /// wrapping.
        /// </summary>
        string Clock() { TimeSpan t = DateTime.Now - started; return ((int)t.TotalMinutes) + ":" + t.Seconds.ToString("00"); }

        // — el trabajo, en un hilo aparte ——
        sealed class Plan { public string Root, GameForLauncher, Eboot, Extras; public bool Desk, Start, Rebuild; }

        /// <summary>
        /// progressFrom and progressTo bound the current phase on the bar; progressNow is what is
        /// shown; creepTo is where the timer drifts while no marks arrive.
        /// </summary>
        float progressFrom, progressTo, progressNow, creepTo;     // el reparto de la barra: una fase concreta
        System.Windows.Forms.Timer creep;                         // el tiempo en marcha y el avance lento
        /// <summary>
        /// StepRx matches script marks such as "== 4/6 Analizando"; NinjaRx matches build lines
        /// such as "[1180/2071] Building …".
        /// </summary>
        static readonly Regex StepRx = new Regex(@"^== (\d+)/(\d+) ");
        static readonly Regex NinjaRx = new Regex(@"^\[(\d+)/(\d+)\] ");
        // el inicio de cada paso, en fracción de la fase de compilar: los de setup.sh
        // (6 pasos) y los de la recompilación (3).
        static readonly float[] SetupAt = { 0f, 0.01f, 0.02f, 0.04f, 0.10f, 0.20f };
        /// <summary>
        /// StepStart uses this when a run announces 3 steps, and SetupAt when it announces 6; other
        /// counts get equal slices.
        /// </summary>
        static readonly float[] RebuildAt = { 0f, 0.08f, 0.85f };
        /// <summary>
        /// Step mark of the process now running; Run resets both values at the start of each call.
        /// </summary>
        int stepNow, stepCount;
        string lastError;                                       // la última línea "ERROR:" de la instalación

        /// <summary>
        /// Sets the status text and the phase range, and jumps the bar to from, never backward.
        /// quiet sets how far the timer may drift inside the phase: 0.9 allows 90%, while 0 allows
        /// none, so only real progress moves the bar. With 0.02 to 0.12 and quiet 0, creepTo is
        /// 0.02.
        /// </summary>
        void Phase(string text, float from, float to, float quiet = 0.9f) {
            Ui(delegate {
                status.Text = text;
                progressFrom = from; progressTo = to; creepTo = from + (to - from) * quiet;
                SetBar(Math.Max(progressNow, from));
            });
            // Logging is called directly, not through Ui, because Log handles its own threading.
            Log(string.Empty); Log("== " + text + "   [" + Clock() + "]");
        }

        /// <summary>
        /// Only moves the bar forward. Each advance also lets creepTo reach 4% of the phase beyond
        /// v, capped at the phase end: in 0.30–0.96 at v = 0.50, creepTo becomes at least 0.5264.
        /// </summary>
        void At(float v) {
            Ui(delegate {
                if (v > progressNow) { SetBar(v); creepTo = Math.Max(creepTo, Math.Min(progressTo, v + (progressTo - progressFrom) * 0.04f)); }
            });
        }

        /// <summary>
        /// Writes and flushes the line to the file at once, so the file keeps everything up to a
        /// crash, and buffers it for the screen. Each call queues a UI drain.
        /// </summary>
        void Log(string line) {
            lock (logLock) { if (log != null) { log.WriteLine(line); log.Flush(); } pending.AppendLine(line); }
            Ui(delegate {
                string t;
                lock (logLock) { t = pending.ToString(); pending.Length = 0; }
                if (t.Length == 0) return;
                // Past 200,000 characters, the box keeps only its last 100,000 before appending.
                if (logBox.TextLength > 200000) logBox.Text = logBox.Text.Substring(logBox.TextLength - 100000);
                logBox.AppendText(t);
            });
        }

        /// <summary>
        /// Runs on the worker thread. In order: extract the port files, import caches from other
        /// installs, copy this program in as Desinstalar.exe, register the uninstall entry, install
        /// MSYS2 if absent, add missing packages, write the game paths, build, run lanzador.sh,
        /// create shortcuts, register again. a marks where the next phase starts on the bar, so
        /// skipped phases move later ones earlier. Any failure lands in the catches; either way the
        /// log is closed and Finish is queued.
        /// </summary>
        void Work(Plan pl) {
            string root = pl.Root;
            try {
                // build must exist before the log file can be opened inside it.
                Directory.CreateDirectory(Path.Combine(root, "build"));
                log = new StreamWriter(Path.Combine(root, "build", "instalar.log"), false, new UTF8Encoding(false));
                started = DateTime.Now;
                Log("Asura's Wrath PC 1.0 — " + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + " — " + root);

                // Decided before extraction: an already compiled port takes the short
                // tools/compilar.sh path, unless the user asked for a rebuild.
                bool fastRelink = Info.Compiled(root) && !pl.Rebuild;
                Phase(L.T("Copiando los archivos del port", "Copying the port files"), 0, 0.02f, 0.9f);
                Extract(root, Log);
                ImportCaches(root);
                // Copies the running installer into the port as Desinstalar.exe, unless it is
                // already running from there; a failure is only logged.
                try {
                    if (!string.Equals(Application.ExecutablePath, Path.Combine(root, "Desinstalar.exe"), StringComparison.OrdinalIgnoreCase))
                        File.Copy(Application.ExecutablePath, Path.Combine(root, "Desinstalar.exe"), true);
                } catch (Exception e) { Log(e.Message); }
                // Registered early so an interrupted install still shows in the uninstall list. It
                // is written again at the end, once AsurasWrath.exe can supply the icon.
                Register(root);

                // — herramientas de compilación ——————————————————————————
                float a = 0.02f;
                string msys = Info.FindMsys(root);
                if (msys == null) {
                    string exe = Path.Combine(Path.GetTempPath(), "msys2-x86_64-latest.exe");
                    // quiet is 0 so the download phase moves only with the bytes that Download
                    // reports.
                    Phase(L.T("Descargando MSYS2 (las herramientas de compilación)", "Downloading MSYS2 (the build tools)"), a, a + 0.10f, 0f);
                    Exception last = null; bool got = false;
                    // Each address is tried up to twice, waiting 2 s after the first failure and 4
                    // s after the second; a cancel rethrows at once. When every address fails, the
                    // last error goes into the message.
                    foreach (string url in Info.MsysUrls) {
                        for (int attempt = 1; attempt <= 2 && !got; attempt++) {
                            try { Download(url, exe, a, a + 0.10f); got = true; }
                            catch (Exception e) {      // un corte se reintenta, y luego con la siguiente dirección
                                last = e;
                                if (cancelled) throw;
                                Log(L.T("aviso: la descarga falló (", "warning: the download failed (") + e.Message + L.T("); se vuelve a intentar", "); trying again"));
                                Thread.Sleep(2000 * attempt);
                            }
                        }
                        if (got) break;
                    }
                    if (!got) Fail(L.T("no se pudo descargar MSYS2 (", "MSYS2 could not be downloaded (") + (last != null ? last.Message : "?") + L.T("). Comprueba la conexión, o instálalo a mano desde https://www.msys2.org en C:\\msys64 y vuelve a abrir el instalador.", "). Check the connection, or install it from https://www.msys2.org into C:\\msys64 and run the installer again."));
                    Phase(L.T("Instalando MSYS2 en C:\\msys64", "Installing MSYS2 in C:\\msys64"), a + 0.10f, a + 0.18f, 0.9f);
                    // The MSYS2 installer runs in its own minimized window. Success is judged by
                    // finding MSYS2 afterwards; the exit code only appears in the error message.
                    int code = RunShell(exe, "in --confirm-command --accept-messages --root C:/msys64");
                    msys = Info.FindMsys(root);
                    if (msys == null) Fail(L.T("MSYS2 no se instaló (código ", "MSYS2 was not installed (code ") + code + L.T("). Instálalo a mano desde https://www.msys2.org en C:\\msys64 y vuelve a abrir el instalador.", "). Install it from https://www.msys2.org into C:\\msys64 and run the installer again."));
                    try { File.Delete(exe); } catch (Exception) { }
                    // 10% of the bar for the download plus 8% for the installation.
                    a += 0.18f;
                }
                Log("MSYS2: " + msys);
                // Writes the MSYS2 root with exactly one trailing backslash and a newline.
                File.WriteAllText(Path.Combine(root, "build", "msys.txt"), msys.TrimEnd('\\') + "\\" + Environment.NewLine);

                // — las herramientas que el port necesita —————————
                Phase(L.T("Comprobando las herramientas de compilación", "Checking the build tools"), a, a + 0.01f, 0.9f);
                // pacman -Q exits 0 only when every listed package is installed, so this one query
                // decides whether the update and install steps run.
                if (Bash(msys, root, "pacman -Q mingw-w64-clang-x86_64-clang mingw-w64-clang-x86_64-cmake mingw-w64-clang-x86_64-ninja mingw-w64-clang-x86_64-python mingw-w64-clang-x86_64-zlib mingw-w64-clang-x86_64-sdl3 >/dev/null 2>&1", null) == 0) {
                    Log(L.T("Ya están todas instaladas.", "All of them are already installed."));
                } else {
                    Phase(L.T("Poniendo MSYS2 al día", "Updating MSYS2"), a, a + 0.08f, 0.9f);
                    // The full system update runs twice, and neither exit code is checked.
                    Bash(msys, root, "pacman -Syu --noconfirm", null);
                    Bash(msys, root, "pacman -Syu --noconfirm", null);
                    Phase(L.T("Instalando el compilador y las bibliotecas (clang, CMake, Ninja, Python, zlib, SDL3)", "Installing the compiler and libraries (clang, CMake, Ninja, Python, zlib, SDL3)"), a + 0.08f, a + 0.20f, 0.9f);
                    // If the plain install fails, it is retried with a database refresh (-Sy);
                    // only a second failure stops the install.
                    if (Bash(msys, root, "pacman -S --needed --noconfirm mingw-w64-clang-x86_64-clang mingw-w64-clang-x86_64-cmake mingw-w64-clang-x86_64-ninja mingw-w64-clang-x86_64-python mingw-w64-clang-x86_64-zlib mingw-w64-clang-x86_64-sdl3", null) != 0
                        && Bash(msys, root, "pacman -Sy --needed --noconfirm mingw-w64-clang-x86_64-clang mingw-w64-clang-x86_64-cmake mingw-w64-clang-x86_64-ninja mingw-w64-clang-x86_64-python mingw-w64-clang-x86_64-zlib mingw-w64-clang-x86_64-sdl3", null) != 0)
                        Fail(L.T("no se pudieron instalar los paquetes de MSYS2 (¿hay conexión a Internet?).", "the MSYS2 packages could not be installed (is there an Internet connection?)."));
                    a += 0.2f;
                }

                a += 0.01f;
                Phase(L.T("Apuntando tu copia del juego", "Pointing to your copy of the game"), a, a + 0.005f, 0.9f);
                // Writes the game path into lanzador.ini and, when chosen, the extras folder into
                // opciones.txt.
                Configure(pl);
                a += 0.005f;

                // — compilar ———————————————————————————————————
                if (fastRelink) {
                    // Both build paths end their phase at 0.96. The low drift (0.3, or 0.15 for
                    // the full build) leaves most of the bar to the step and ninja marks that Run
                    // reads.
                    Phase(L.T("Compilando el port con esta versión", "Building the port with this version"), a, 0.96f, 0.3f);
                    if (Bash(msys, root, "bash tools/compilar.sh", null) != 0) Fail(BuildFailed());
                } else {
                    Phase(L.T("Compilando el port con tu EBOOT.elf", "Building the port from your EBOOT.elf"), a, 0.96f, 0.15f);
                    Dictionary<string, string> env = new Dictionary<string, string>();
                    // The path reaches the script through the environment and cygpath converts it
                    // there, so spaces or quotes in it need no shell escaping.
                    env["AW_EBOOT"] = pl.Eboot;       // se pasa por entorno: no hay que escapar la ruta
                    if (Bash(msys, root, "./setup.sh \"$(cygpath -u \"$AW_EBOOT\")\"", env) != 0) Fail(BuildFailed());
                }

                // — lanzador y accesos directos ——————————————————————
                Phase(L.T("Preparando el lanzador", "Preparing the launcher"), 0.96f, 0.995f, 0.9f);
                if (Directory.Exists(Path.Combine(root, ".git"))) Bash(msys, root, "git config core.hooksPath .githooks 2>/dev/null || true", null);
                Dictionary<string, string> env2 = new Dictionary<string, string>();
                // Tells lanzador.sh not to create shortcuts; Links makes them below.
                env2["AW_SIN_ACCESO_DIRECTO"] = "1";  // los accesos directos los crea el instalador
                // A failed lanzador.sh is accepted when AsurasWrath.exe and SDL3.dll are already
                // in place. Otherwise the last ERROR line from the output, if any, becomes the
                // message.
                if (Bash(msys, root, "./lanzador.sh", env2) != 0) {
                    if (File.Exists(Path.Combine(root, "AsurasWrath.exe")) && File.Exists(Path.Combine(root, "SDL3.dll")))
                        Log(L.T("aviso: lanzador.sh no terminó; los accesos directos los crea el instalador.", "warning: lanzador.sh didn't finish; the installer creates the shortcuts."));
                    else Fail(lastError != null ? L.T("no se pudo preparar el lanzador: ", "the launcher could not be prepared: ") + lastError : L.T("no se pudo preparar el lanzador (lanzador.sh).", "the launcher could not be prepared (lanzador.sh)."));
                }
                // Shortcuts are created even when lanzador.sh did not finish.
                Links(root, pl.Desk, pl.Start);

                Register(root);
                Ui(delegate { SetBar(1f); });
                Log(string.Empty); Log(L.T("Instalación terminada en ", "Installation finished in ") + Clock() + L.T(" (minutos:segundos).", " (minutes:seconds)."));
                // ok is set only after every step has succeeded.
                ok = true;
            } catch (InstallError ie) {
                failure = ie.Message;
            } catch (Exception e) {
                // Any other exception reads as "cancelled" once the user has cancelled, because
                // killing a process or a download surfaces as an ordinary error.
                failure = cancelled ? L.T("cancelada.", "cancelled.") : e.Message;
            }
            if (!ok && failure != null) Log("ERROR: " + failure);
            // The writer is closed and nulled under the lock, so a late Log from an output handler
            // finds no writer instead of a closed one.
            lock (logLock) { if (log != null) { log.Dispose(); log = null; } }
            // Finish runs on the UI thread after all of Work's state has been written.
            Ui(Finish);
        }

        /// <summary>
        /// Stops the timer, writes the result texts, shows either the play box or the log button,
        /// and moves to the finish page, whose title reads ok.
        /// </summary>
        void Finish() {
            if (creep != null) creep.Stop();
            doneTitle.Text = ok ? L.T("Asura's Wrath está listo para jugar.", "Asura's Wrath is ready to play.") : L.T("La instalación no se pudo terminar", "The installation could not be finished");
            doneTitle.ForeColor = ok ? Look.Gold : Look.Bad;
            doneText.Text = ok
                ? L.T("Ábrelo desde el acceso directo «Asura's Wrath»: en el lanzador eliges la resolución, las imágenes por segundo, los mandos, los iconos de los botones y el idioma, y pulsas Jugar.\r\n\r\nPara actualizar a una versión nueva del port, abre su instalador y elige esta misma carpeta: tus partidas, trofeos y opciones se conservan.", "Open it from the \"Asura's Wrath\" shortcut: in the launcher you choose the resolution, frame rate, controls, button icons and language, and press Play.\r\n\r\nTo update to a new version of the port, run its installer and choose this same folder: your saves, trophies and options are kept.")
                : (cancelled ? L.T("Has cancelado la instalación. ", "You cancelled the installation. ") : L.T("Motivo: ", "Reason: ") + failure + "\r\n\r\n") + L.T("Puedes volver a abrir el instalador: sigue donde lo dejó. Si pides ayuda, adjunta el registro (build\\instalar.log), sin archivos del juego.", "You can run the installer again: it picks up where it left off. If you ask for help, attach the log (build\\instalar.log), without game files.");
            playNow.Visible = ok;
            showLog.Visible = !ok;
            Go(Page.Done);
        }
        #endregion

        #region IO de la instalación — extracción, caches, registro
        // Trae de otras copias del port lo ya generado con el mismo generador de SPU:
        // los programas de las SPU traducidos, la spu_cache y la caché de la tarjeta
        // gráfica. Así las primeras partidas no van lentas.
        void ImportCaches(string root) {
            // The generator tag is read from the GENERADOR define in runtime/spu_aot.cpp; without
            // one nothing is imported. For each other port from Info.OtherPorts, it copies
            // translated SPU sources whose second line equals the tag, missing spu_cache files,
            // merged ".entradas" lines, and the graphics cache when this install has none.
            // Existing files here are never replaced; ".entradas" files only gain lines.
            string generador = null;
            try { Match gm = Regex.Match(File.ReadAllText(Path.Combine(root, "runtime", "spu_aot.cpp")), @"#define GENERADOR ""([^""]*)"""); if (gm.Success) generador = gm.Groups[1].Value; } catch (Exception) { }
            if (generador == null) return;
            foreach (string dir in Info.OtherPorts(root)) {
                int programs = 0, cacheFiles = 0;
                bool pipe = false;
                try {
                    string srcSpu = Path.Combine(dir, "build", "spu_gen"), dstSpu = Path.Combine(root, "build", "spu_gen");
                    if (Directory.Exists(srcSpu)) foreach (string f in Directory.GetFiles(srcSpu, "spu_*.cpp")) {
                        string dst = Path.Combine(dstSpu, Path.GetFileName(f)); if (File.Exists(dst)) continue;
                        string t = File.ReadAllText(f);
                        // Split into at most three parts, so only the first two lines are cut out
                        // and the rest of the file stays in one piece.
                        string[] cab = t.Split(new[] { '\n' }, 3);
                        if (cab.Length < 2 || cab[1].TrimEnd('\r') != generador) continue;   // la segunda línea: el generador
                        if (t.Contains("ull, 0x1A900, ")) continue;
                        Directory.CreateDirectory(dstSpu); File.Copy(f, dst); programs++;
                    }
                    string srcCache = Path.Combine(dir, "spu_cache"), dstCache = Path.Combine(root, "spu_cache");
                    if (Directory.Exists(srcCache)) foreach (string f in Directory.GetFiles(srcCache)) {
                        string n = Path.GetFileName(f); string dst = Path.Combine(dstCache, n);
                        Directory.CreateDirectory(dstCache);
                        if (!File.Exists(dst)) { File.Copy(f, dst); cacheFiles++; }
                        else if (n.EndsWith(".entradas", StringComparison.OrdinalIgnoreCase)) {
                            // se añaden las entradas que aún no estén
                            List<string> have = new List<string>(File.ReadAllLines(dst)); int antes = have.Count;
                            // Lines are compared exactly, whitespace included. Blank lines are
                            // skipped, and the file is rewritten only when something was added.
                            foreach (string l in File.ReadAllLines(f)) if (l.Trim().Length > 0 && !have.Contains(l)) have.Add(l);
                            if (have.Count != antes) { File.WriteAllLines(dst, have.ToArray()); cacheFiles++; }
                        }
                    }
                    string srcGl = Path.Combine(dir, "datos", "programas_gl.bin"), dstGl = Path.Combine(root, "datos", "programas_gl.bin");
                    if (File.Exists(srcGl) && !File.Exists(dstGl)) { Directory.CreateDirectory(Path.GetDirectoryName(dstGl)); File.Copy(srcGl, dstGl); pipe = true; }   // la caché de la tarjeta gráfica, si aquí no hay ninguna
                } catch (Exception e) { Log(L.T("aviso: ", "warning: ") + e.Message); }
                if (programs > 0 || cacheFiles > 0 || pipe) Log(String.Format(L.T("De {0}: {1} programas de las SPU ya traducidos, {2} archivos de spu_cache{3} (así las primeras partidas no van lentas).", "From {0}: {1} SPU programs already translated, {2} spu_cache files{3} (so the first sessions aren't slow)."), dir, programs, cacheFiles, pipe ? L.T(" y la caché de la tarjeta gráfica", " and the graphics card cache") : string.Empty));
            }
        }

        /// <summary>
        /// The extras folder is written under both the actualizacion and dlc keys; without extras,
        /// opciones.txt is left unchanged.
        /// </summary>
        void Configure(Plan pl) {
            string ini = Path.Combine(pl.Root, "lanzador.ini");
            string opciones = Path.Combine(pl.Root, "opciones.txt");
            Info.SetKey(ini, "juego", pl.GameForLauncher);
            Log(L.T("juego: ", "game: ") + pl.GameForLauncher);
            Log("EBOOT.elf: " + pl.Eboot);
            if (pl.Extras != null) { Info.SetKey(opciones, "actualizacion", pl.Extras); Info.SetKey(opciones, "dlc", pl.Extras); Log(L.T("actualización y DLC: ", "update and DLC: ") + pl.Extras); }
        }

        // Saca los archivos del port del port.zip incluido (sin su carpeta de primer
        // nivel). Los que ya están iguales no se reescriben.
        public static int Extract(string root, Action<string> say) {
            // Takes its logger as a parameter and uses no instance state. A missing port.zip stops
            // here through Fail.
            int written = 0, kept = 0;
            using (Stream s = Info.Resource("port.zip")) {
                if (s == null) Fail(L.T("al instalador le faltan los archivos del port.", "the installer is missing the port files."));
                using (ZipArchive z = new ZipArchive(s, ZipArchiveMode.Read)) {
                    foreach (ZipArchiveEntry e in z.Entries) {
                        string name = e.FullName;
                        // Entries are taken relative to their first folder, which is dropped, so
                        // "port/tools/x.sh" becomes "tools/x.sh". Entries without a slash, which
                        // are top-level files, are skipped.
                        int slash = name.IndexOf('/');
                        if (slash < 0) continue;
                        name = name.Substring(slash + 1);
                        // Names that are empty, contain ".." or ":", or start with "/" are
                        // skipped.
                        if (name.Length == 0 || name.Contains("..") || name.StartsWith("/") || name.Contains(":")) continue;
                        string dst = Path.Combine(root, name.Replace('/', Path.DirectorySeparatorChar));
                        // A trailing slash marks a folder entry, which only needs creating.
                        if (name.EndsWith("/")) { Directory.CreateDirectory(dst); continue; }
                        Directory.CreateDirectory(Path.GetDirectoryName(dst));
                        // The whole entry is read into memory and compared byte by byte with the
                        // existing file; an identical file is left untouched and counted as kept.
                        byte[] data;
                        using (Stream fs = e.Open())
                        using (MemoryStream ms = new MemoryStream()) { fs.CopyTo(ms); data = ms.ToArray(); }
                        // mismo tamaño y mismo contenido: se deja.
                        if (File.Exists(dst) && new FileInfo(dst).Length == data.Length && Same(File.ReadAllBytes(dst), data)) { kept++; continue; }
                        // Clears attributes such as read-only so the overwrite can succeed.
                        if (File.Exists(dst)) File.SetAttributes(dst, FileAttributes.Normal);
                        File.WriteAllBytes(dst, data);
                        written++;
                    }
                }
            }
            if (say != null) say(written + L.T(" archivos nuevos o cambiados en ", " new or changed files in ") + root + (kept > 0 ? " (" + kept + L.T(" iguales)", " unchanged)") : string.Empty));
            return written;
        }

        /// <summary>
        /// Element-by-element comparison; arrays of different lengths are never equal.
        /// </summary>
        static bool Same(byte[] a, byte[] b) { if (a.Length != b.Length) return false; for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false; return true; }

        /// <summary>
        /// Writes the uninstall entry under the current user's hive, so no elevation is needed;
        /// errors are only logged. DisplayIcon falls back to the uninstaller until the port's
        /// executable exists.
        /// </summary>
        void Register(string root) {
            try {
                string exe = Path.Combine(root, "AsurasWrath.exe");
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\AsurasWrathPC")) {
                    key.SetValue("DisplayName", "Asura's Wrath" + L.T(" (port para PC)", " (PC port)"));
                    key.SetValue("DisplayVersion", "1.0");
                    key.SetValue("Publisher", L.T("SyriBex (proyecto de aficionados)", "SyriBex (fan project)"));
                    key.SetValue("InstallLocation", root);
                    key.SetValue("DisplayIcon", File.Exists(exe) ? exe : Path.Combine(root, "Desinstalar.exe"));
                    key.SetValue("UninstallString", "\"" + Path.Combine(root, "Desinstalar.exe") + "\" /desinstalar");
                    key.SetValue("URLInfoAbout", "https://github.com/SyriBex/asura-port");
                    key.SetValue("NoModify", 1, RegistryValueKind.DWord); key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                    // EstimatedSize is in kilobytes: 4,194,304 KB is 4 GB.
                    key.SetValue("EstimatedSize", 4194304, RegistryValueKind.DWord);
                }
            } catch (Exception e) { Log(e.Message); }
        }

        // Los accesos directos del escritorio y del menú Inicio.
        void Links(string root, bool desk, bool start) {
            // Shortcuts point to the executable when it exists, with its first icon, and otherwise
            // to Jugar.cmd with the launcher's .ico.
            string exe = Path.Combine(root, "AsurasWrath.exe");
            string target = File.Exists(exe) ? exe : Path.Combine(root, "Jugar.cmd");
            string icon = File.Exists(exe) ? exe + ",0" : Info.P(root, "tools", "lanzador", "asura.ico");
            string desc = "Asura's Wrath" + L.T(" (port nativo)", " (native port)");
            try {
                // With the desktop box unticked, the existing desktop shortcut is deleted only
                // when it points into this install.
                if (!desk && Info.Inside(Info.LinkDir(Info.DesktopLink), root)) File.Delete(Info.DesktopLink);
                if (desk) Info.Shortcut(Info.DesktopLink, target, string.Empty, root, icon, desc);
                // Unticking the Start menu box removes the whole Info.StartMenuDir folder, while
                // ticking it recreates both shortcuts in it.
                if (start) {
                    Directory.CreateDirectory(Info.StartMenuDir);
                    Info.Shortcut(Path.Combine(Info.StartMenuDir, "Asura's Wrath.lnk"), target, string.Empty, root, icon, desc);
                    // el de desinstalar, en el idioma de ahora
                    string uninst = L.T("Desinstalar ", "Uninstall ") + "Asura's Wrath";
                    // Both language variants are deleted first, so only the current language's
                    // uninstall shortcut remains.
                    foreach (string vieja in new[] { "Desinstalar Asura's Wrath.lnk", "Uninstall Asura's Wrath.lnk" })
                        try { File.Delete(Path.Combine(Info.StartMenuDir, vieja)); } catch (Exception) { }
                    Info.Shortcut(Path.Combine(Info.StartMenuDir, uninst + ".lnk"), Path.Combine(root, "Desinstalar.exe"), "/desinstalar",
                        root, Path.Combine(root, "Desinstalar.exe") + ",0", uninst);
                } else if (Directory.Exists(Info.StartMenuDir)) Directory.Delete(Info.StartMenuDir, true);
            } catch (Exception e) { Log(L.T("aviso: accesos directos: ", "warning: shortcuts: ") + e.Message); }
            // refresca la caché de iconos
            try { string ie4u = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "ie4uinit.exe"); if (File.Exists(ie4u)) { ProcessStartInfo pi = new ProcessStartInfo(ie4u, "-show") { UseShellExecute = false, CreateNoWindow = true }; using (Process p = Process.Start(pi)) p.WaitForExit(10000); } } catch (Exception) { }
        }
        #endregion

        #region Descargar, herramientas de compilación y lanzar
        // — descargas y ejecución (en el hilo del trabajo) —————————————
        // Descarga asíncrona (DownloadFileAsync + eventos): se puede cancelar y el
        // progreso llega como evento.
        void Download(string url, string dst, float from, float to) {
            // Sets TLS 1.2 process-wide before the request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            Log(url);
            // Waits on an event that the completion handler sets. Progress maps received bytes
            // onto from..to through At, and each progress event checks for a cancel. Halfway
            // through a 0.02–0.12 range, the bar is at 0.07. A file under 1 MiB counts as
            // incomplete.
            using (ManualResetEvent done = new ManualResetEvent(false))
            using (WebClient wc = new WebClient()) {
                Exception err = null;
                wc.DownloadProgressChanged += (s, e) => {
                    if (e.TotalBytesToReceive > 0) At(from + (to - from) * e.BytesReceived / e.TotalBytesToReceive);
                    if (cancelled) wc.CancelAsync();
                };
                wc.DownloadFileCompleted += (s, e) => { err = e.Error; if (e.Cancelled) err = new Exception(L.T("cancelada", "cancelled")); done.Set(); };
                wc.DownloadFileAsync(new Uri(url), dst);
                done.WaitOne();
                // An error from the asynchronous callback is rethrown here, on the worker thread.
                if (err != null) throw err;
                if (!File.Exists(dst) || new FileInfo(dst).Length < 1048576) throw new Exception(L.T("descarga incompleta", "incomplete download"));
            }
        }

        /// <summary>
        /// Writes the command into build/paso.sh after lines that close stdin and change into the
        /// root (passed as AW_RAIZ and converted by cygpath). It runs the script with bash -l in
        /// the CLANG64 environment; extra variables override the defaults. The same file is
        /// overwritten on every call.
        /// </summary>
        int Bash(string msys, string root, string command, Dictionary<string, string> extra) {
            string script = Path.Combine(root, "build", "paso.sh");
            File.WriteAllText(script, "exec </dev/null\ncd \"$(cygpath -u \"$AW_RAIZ\")\" || exit 1\n" + command + "\n", new UTF8Encoding(false));
            Dictionary<string, string> vars = new Dictionary<string, string>();
            vars["MSYSTEM"] = "CLANG64"; vars["CHERE_INVOKING"] = "1"; vars["AW_RAIZ"] = root;
            if (extra != null) foreach (KeyValuePair<string, string> kv in extra) vars[kv.Key] = kv.Value;
            Log("$ " + command);
            string bash = Path.Combine(msys, "usr", "bin", "bash.exe");
            // The script path is passed with forward slashes.
            return Run(bash, "-l \"" + script.Replace('\\', '/') + "\"", vars);
        }

        // Ejecuta un programa con su propia ventana (minimizada) y espera a que acabe.
        int RunShell(string file, string args) {
            // A cancel is checked before starting and after the wait; while waiting, running lets
            // Cancel kill the process.
            if (cancelled) Fail(L.T("cancelada.", "cancelled."));
            Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Minimized });
            try { running = p; p.WaitForExit(); running = null; if (cancelled) Fail(L.T("cancelada.", "cancelled.")); return p.ExitCode; }
            finally { p.Dispose(); }
        }
        string BuildFailed() {
            return lastError != null ? L.T("falló la compilación del port: ", "building the port failed: ") + lastError : L.T("falló la compilación del port. Las últimas líneas del registro dicen por qué.", "building the port failed. The last lines of the log say why.");
        }

        // Ejecuta sin ventana y escribe la salida en el registro. La barra sigue las
        // marcas que imprime el guion ("== i/n") y las líneas de ninja ("[i/n]").
        int Run(string file, string args, Dictionary<string, string> env) {
            // The line handler runs on the output threads. It keeps the last ERROR line,
            // timestamps step marks, and moves the bar: a step mark jumps to that step's start,
            // and a ninja line interpolates within the current step. For 6 steps in a 0.25–0.96
            // phase, "[1035/2070]" in step 6 gives 0.20 + 0.80·0.5 = 0.60 of the phase, so 0.25 +
            // 0.71·0.60 ≈ 0.676.
            if (cancelled) Fail(L.T("cancelada.", "cancelled."));
            stepNow = 0; stepCount = 0;   // el contador es por invocación
            // stdin is redirected and then closed, so a tool that reads input gets end of file at
            // once; both output streams are decoded as UTF-8.
            ProcessStartInfo psi = new ProcessStartInfo(file, args) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8 };
            if (env != null) foreach (KeyValuePair<string, string> kv in env) psi.EnvironmentVariables[kv.Key] = kv.Value;
            using (Process p = new Process { StartInfo = psi }) {
                DataReceivedEventHandler onLine = (o, e) => {
                    if (e.Data == null) return;
                    string ln = e.Data;
                    if (ln.StartsWith("ERROR: ")) lastError = ln.Substring(7).Trim();
                    Log(ln.StartsWith("== ") ? ln + "   [" + Clock() + "]" : ln);
                    Match m = StepRx.Match(ln);
                    if (m.Success) {
                        stepNow = int.Parse(m.Groups[1].Value); stepCount = int.Parse(m.Groups[2].Value);
                        // Marks outside 1..n are logged but do not move the bar.
                        if (stepCount > 0 && stepNow >= 1 && stepNow <= stepCount)
                            At(progressFrom + (progressTo - progressFrom) * StepStart(stepNow, stepCount));
                    }
                    m = NinjaRx.Match(ln);
                    // Ninja lines count only after a step mark in the same run, since the step
                    // decides which slice they fill.
                    if (m.Success && stepCount > 0 && stepNow >= 1) {
                        float done = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), all = float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                        float from = StepStart(stepNow, stepCount), to = StepStart(stepNow + 1, stepCount);
                        if (all > 0) At(progressFrom + (progressTo - progressFrom) * (from + (to - from) * done / all));
                    }
                };
                p.OutputDataReceived += onLine; p.ErrorDataReceived += onLine;
                p.Start();
                try { p.StandardInput.Close(); } catch (Exception) { }
                running = p;
                p.BeginOutputReadLine(); p.BeginErrorReadLine();
                // No timeout, so a hang waits until the user cancels.
                p.WaitForExit();                                       // sin tiempo de espera: compilar el port entero puede tardar
                running = null;
                if (cancelled) Fail(L.T("cancelada.", "cancelled."));
                return p.ExitCode;
            }
        }

        // dónde empieza el paso k de n, en fracción de la fase.
        float StepStart(int k, int n) {
            // 6 steps use SetupAt, 3 steps use RebuildAt, and any other count gets equal slices; k
            // beyond n returns 1, the end of the phase. StepStart(3, 4) = 0.5.
            float[] at = n == 6 ? SetupAt : n == 3 ? RebuildAt : null;
            if (k > n) return 1f;
            return at != null ? at[k - 1] : (float)(k - 1) / n;
        }
        #endregion

        #region Demo
        // Para revisar la interfaz sin instalar: salta a una página y la rellena con
        // datos de muestra, sin tocar el disco ni lanzar procesos.
        public bool Searching { get { return searching; } }

        /// <summary>
        /// Ticks the acceptance box, optionally fills a game path marked as the user's, and jumps
        /// to the requested page clamped to Welcome…Extras.
        /// </summary>
        public void GoReal(int n, string juego) {        // las páginas de verdad, con el juego que se indique
            accept.Checked = true;
            if (juego != null) { gameTouched = true; gameBox.Text = juego; }
            Go((Page)Math.Max(0, Math.Min((int)Page.Extras, n)));         // hasta Extras (la instalación, no)
        }

        /// <summary>
        /// The page is clamped to Welcome…Done and filled with sample values without touching the
        /// disk. Install shows a mock state without starting the worker, and Done sets ok and calls
        /// Finish as a real install would.
        /// </summary>
        public void Preview(int n) {
            Page p = (Page)Math.Max(0, Math.Min((int)Page.Done, n));
            searching = false;
            folderBox.Text = @"C:\AsurasWrath";
            if (p >= Page.Folder) accept.Checked = true;
            if (p == Page.Game) {
                Go(p);
                gameTouched = true; gameBox.Text = @"D:\Juegos\PS3\Asura's Wrath";
                game = new Juego { Path = gameBox.Text, Pg = gameBox.Text + @"\PS3_GAME", TitleId = "BLES01227", Version = "01.00" };
                gameInfo.Text = "✓ Asura's Wrath " + L.T("europeo", "European") + " (BLES01227), " + L.T("versión ", "version ") + "01.00"
                    + "  ·  " + L.T("carpeta del disco", "disc folder") + "\r\n"
                    + L.T("El juego la lee desde ahí cada vez que juegas: déjala donde está.", "The game reads it there every time you play: leave it where it is.");
                gameInfo.ForeColor = Look.Gold;
                eboot = @"D:\Juegos\PS3\Asura's Wrath\PS3_GAME\USRDIR\EBOOT.elf";
                ebootInfo.Text = "✓ " + eboot + "\r\n" + L.T("Es el analizado (BLES01227, disco o actualización 01.02).", "It is the analysed one (BLES01227, disc or 01.02 update).");
                ebootInfo.ForeColor = Look.Gold; ebootHelp.Text = string.Empty;
                chooseElf.Visible = recheck.Visible = false; LayoutGame();
                searchInfo.Text = L.T("Encontrado en tu equipo: 1 copia del juego, la actualización o los DLC.", "Found on your PC: 1 copy of the game, the update or the DLC.");
                UpdateButtons();
            } else if (p == Page.Extras) {
                Go(p);
                extrasTouched = true; extrasBox.Text = @"D:\PS3\dev_hdd0\game\BLES01227";
                useExtras.Checked = true;
                extrasInfo.Text = "✓ " + L.T("actualización ", "update ") + "01.02  ·  9 DLC";
                extrasInfo.ForeColor = Look.Gold;
                // The change handlers have already checked the sample folder. Its text and Next
                // are overwritten directly because extras stays null, which UpdateButtons would
                // reject with the box ticked.
                next.Enabled = true;
            } else if (p == Page.Install) {
                Go(Page.Install);
                status.Text = L.T("Compilando el port con tu EBOOT.elf", "Building the port from your EBOOT.elf");
                SetBar(0.62f);
                elapsed.Text = L.T("Tiempo: 9:41  ·  puedes seguir usando el equipo", "Time: 9:41  ·  you can keep using your PC");
                logBox.Text = "== 4/6 Analizando   [2:10]\r\n\r\n== 5/6 Recompilando el PPU a C++   [3:02]\r\n\r\n== 6/6 Compilando (la primera vez tarda: unos 10 minutos en un PC de 8 núcleos)   [4:37]\r\n[1180/2071] Building CXX object CMakeFiles/asura.dir/build/recomp/ppu_0412.cpp.obj\r\n[1181/2071] Building CXX object CMakeFiles/asura.dir/build/recomp/ppu_0413.cpp.obj\r\n[1182/2071] Building CXX object CMakeFiles/asura.dir/build/recomp/ppu_0414.cpp.obj";
            } else if (p == Page.Done) {
                // Goes through Finish so the finish page shows exactly as it does after a
                // successful install.
                ok = true; Finish();                       // igual que al terminar la instalación
            } else {
                Go(p);
            }
        }

        #endregion
    }
}
