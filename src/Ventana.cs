/*
 * Custom-painted window that lists the power modes held by Almacen, shows the selected one with
 * battery percent and power-line state, and applies a mode when a row is clicked or its digit key
 * pressed. Everything is laid out in 96-DPI units and multiplied by _S through R. Shown sets the
 * scale, loads Almacen and builds the rows before anything is selectable. Elegir applies a mode,
 * and AbrirAjustes rebuilds everything after the settings dialog. A five-second timer rereads the
 * power state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ModoEnergia
{
    public sealed partial class Ventana : Form
    {
        /// <summary>
        /// Returns an HRESULT, zero on success; OnHandleCreated relies on this to decide whether to
        /// retry.
        /// </summary>
        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int atributo, ref int valor, int tamano);

        /// <summary>
        /// Width, y where the first row starts, and row height, all in 96-DPI units.
        /// </summary>
        private const float ANCHO = 380, ALTO_LISTA = 182, FILA = 46;

        /// <summary>
        /// Pixel rectangles parallel to _visibles by index; Recalcular rebuilds both together.
        /// </summary>
        private readonly List<RectangleF> _filas = new List<RectangleF>();
        private readonly List<Modo> _visibles = new List<Modo>();
        /// <summary>
        /// -1 means nothing hovered, -2 the settings button, zero or more a row index.
        /// </summary>
        private int _hover = -1;
        /// <summary>
        /// Index into _visibles shown as active; -1 or out of range paints "Personalizado".
        /// </summary>
        private int _sel = -1;

        /// <summary>
        /// Pixel scale, 1 until Shown sets DeviceDpi / 96, e.g. 144 DPI gives 1.5.
        /// </summary>
        private float _S = 1f;
        /// <summary>
        /// -1 means unknown and is painted as "--".
        /// </summary>
        private int _pct = -1;
        private bool _enchufado = true;
        private string _plan = "";
        private RectangleF _btnAjustes;

        private readonly System.Windows.Forms.Timer _refresco = new System.Windows.Forms.Timer();

        internal static readonly Color Fondo = Color.FromArgb(21, 23, 29);
        internal static readonly Color Texto = Color.FromArgb(232, 234, 240);
        private static readonly Color Tenue = Color.FromArgb(138, 144, 160);
        private static readonly Color Linea = Color.FromArgb(38, 42, 52);
        internal static readonly Color Hover = Color.FromArgb(30, 33, 41);

        /// <summary>
        /// Converts layout units to pixels, e.g. with _S = 1.25, R(338, 26, 20, 20) gives (422.5,
        /// 32.5, 25, 25).
        /// </summary>
        private RectangleF R(float x, float y, float w, float h)
        {
            return new RectangleF(x * _S, y * _S, w * _S, h * _S);
        }

        /// <summary>
        /// Sizes are in points, so callers pass them without multiplying by _S.
        /// </summary>
        private Font F(string familia, float tam, FontStyle estilo)
        {
            return new Font(familia, tam, estilo, GraphicsUnit.Point);
        }

        public Ventana()
        {
            Text = "Modo de energía";
            ShowIcon = true;
            Icon = IconoApp.Obtener();
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            // Scaling is done by hand through _S, so WinForms must not scale the layout a second
            // time.
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Fondo;
            ForeColor = Texto;

            DoubleBuffered = true;
            // All drawing happens in OnPaint onto a buffer, with no separate background erase.
            SetStyle(ControlStyles.UserPaint
                   | ControlStyles.ResizeRedraw
                   | ControlStyles.AllPaintingInWmPaint
                   | ControlStyles.OptimizedDoubleBuffer, true);

            // Lets the form's KeyDown handler see keystrokes first.
            KeyPreview = true;
            // Recalcular replaces this size once the form is shown.
            ClientSize = new Size((int)ANCHO, 340);

            _refresco.Interval = 5000;
            // The timer runs on the UI thread, so the state can be reread and repainted directly.
            _refresco.Tick += (s, e) => { LeerEstado(); Invalidate(); };

            Shown += (s, e) =>
            {
                // Order matters: R reads _S, Recalcular reads Almacen.Modos, and IndiceActivo
                // needs the loaded data.
                _S = DeviceDpi / 96f;
                Almacen.Cargar();
                Recalcular();
                LeerEstado();
                _sel = Almacen.IndiceActivo();
                _refresco.Start();
            };

            KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Escape) Close();
                if (e.KeyCode == Keys.F1) AbrirAjustes();
                int n = -1;
                // D1 maps to index 0 and D9 to 8, so pressing 3 picks the third row; digits beyond
                // the row count are ignored.
                if (e.KeyCode >= Keys.D1 && e.KeyCode <= Keys.D9) n = e.KeyCode - Keys.D1;
                if (e.KeyCode >= Keys.NumPad1 && e.KeyCode <= Keys.NumPad9) n = e.KeyCode - Keys.NumPad1;
                if (n >= 0 && n < _visibles.Count) Elegir(n);
            };
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            int oscuro = 1;
            // Tries attribute 20 and falls back to 19 only when the first call returns a nonzero
            // HRESULT.
            if (DwmSetWindowAttribute(Handle, 20, ref oscuro, 4) != 0)
                DwmSetWindowAttribute(Handle, 19, ref oscuro, 4);
        }

        private void Recalcular()
        {
            _visibles.Clear();
            _visibles.AddRange(Almacen.Modos);

            _filas.Clear();
            for (int i = 0; i < _visibles.Count; i++)
                _filas.Add(R(0, ALTO_LISTA + i * FILA, ANCHO, FILA));

            _btnAjustes = R(338, 26, 20, 20);

            // Adds a 22-unit bottom margin, e.g. four modes give 182 + 4 × 46 + 22 = 388 units,
            // 388 pixels at 96 DPI; an empty list keeps one row for its "No hay modos" line.
            float alto = ALTO_LISTA + Math.Max(_visibles.Count, 1) * FILA + 22f;
            ClientSize = new Size((int)(ANCHO * _S), (int)(alto * _S));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Everything is painted each time in fixed order: header, settings glyph, active-plan
            // block, then rows.
            Graphics g = Dibujo.Preparar(e.Graphics);
            g.Clear(Fondo);

            Dibujo.Texto(g, "Energía", F("Segoe UI Semibold", 15f, FontStyle.Regular), Texto, 24 * _S, 24 * _S);
            Dibujo.Texto(g, "Lenovo IdeaPad Slim 3", F("Segoe UI", 8.5f, FontStyle.Regular), Tenue, 25 * _S, 52 * _S);

            PintarAjustes(g);

            LineaH(g, 82);

            Dibujo.Texto(g, "P L A N   A C T I V O", F("Segoe UI", 7f, FontStyle.Regular), Tenue, 25 * _S, 98 * _S);
            string nombre = (_sel >= 0 && _sel < _visibles.Count) ? _visibles[_sel].Nombre : "Personalizado";
            Dibujo.Texto(g, nombre, F("Segoe UI Semibold", 18f, FontStyle.Regular), Texto, 24 * _S, 114 * _S);
            // E.g. 87 on mains power gives "87 %   ·   Enchufado".
            string datos = (_pct >= 0 ? _pct + " %" : "--") + "   ·   " + (_enchufado ? "Enchufado" : "Con batería");
            Dibujo.Texto(g, datos, F("Segoe UI", 9f, FontStyle.Regular), Tenue, 25 * _S, 144 * _S);

            LineaH(g, 172);

            for (int i = 0; i < _visibles.Count; i++)
                PintarFila(g, i);

            if (_visibles.Count == 0)
                Dibujo.Texto(g, "No hay modos. Abre Ajustes.", F("Segoe UI", 9f, FontStyle.Regular), Tenue, 25 * _S, ALTO_LISTA * _S + 14 * _S);
        }

        private void LineaH(Graphics g, float y)
        {
            using (Pen pl = new Pen(Linea, 1f))
                g.DrawLine(pl, 24 * _S, y * _S, 356 * _S, y * _S);
        }

        private void PintarAjustes(Graphics g)
        {
            // The glyph brightens only while the mouse is over it (_hover == -2).
            Color color = (_hover == -2) ? Texto : Tenue;
            RectangleF a = _btnAjustes;
            using (Pen pl = new Pen(color, 1.6f * _S))
            {
                pl.StartCap = LineCap.Round;
                pl.EndCap = LineCap.Round;
                // Draws three horizontal lines, each with a dot at 32%, 66% and 44% of the width.
                float x0 = a.X + 1f * _S, x1 = a.Right - 1f * _S;
                float xp1 = x0 + (x1 - x0) * 0.32f;
                float xp2 = x0 + (x1 - x0) * 0.66f;
                float xp3 = x0 + (x1 - x0) * 0.44f;
                float yl1 = a.Y + 4f * _S, yl2 = a.Y + a.Height / 2f, yl3 = a.Bottom - 4f * _S;

                g.DrawLine(pl, x0, yl1, x1, yl1);
                g.DrawLine(pl, x0, yl2, x1, yl2);
                g.DrawLine(pl, x0, yl3, x1, yl3);

                using (SolidBrush br = new SolidBrush(color))
                {
                    float r = 3.6f * _S;
                    g.FillEllipse(br, xp1 - r / 2, yl1 - r / 2, r, r);
                    g.FillEllipse(br, xp2 - r / 2, yl2 - r / 2, r, r);
                    g.FillEllipse(br, xp3 - r / 2, yl3 - r / 2, r, r);
                }
            }
        }

        private void PintarFila(Graphics g, int i)
        {
            Modo m = _visibles[i];
            RectangleF r = _filas[i];
            bool activo = (i == _sel);

            // The hover fill is inset 8 units at the sides and 2 at top and bottom.
            if (i == _hover)
                using (SolidBrush b = new SolidBrush(Hover))
                    g.FillRectangle(b, r.X + 8 * _S, r.Y + 2 * _S, r.Width - 16 * _S, r.Height - 4 * _S);

            // The active row gets a thin accent bar in its mode's colour, plus a right-aligned
            // "activo" label below.
            if (activo)
                using (SolidBrush b = new SolidBrush(m.Color))
                    g.FillRectangle(b, r.X + 8 * _S, r.Y + 12 * _S, 2 * _S, r.Height - 24 * _S);

            using (SolidBrush b = new SolidBrush(m.Color))
                g.FillEllipse(b, r.X + 24 * _S, r.Y + r.Height / 2f - 3 * _S, 6 * _S, 6 * _S);

            Dibujo.Texto(g, m.Nombre, F("Segoe UI", 10.5f, FontStyle.Regular),
                activo ? Texto : Color.FromArgb(200, 205, 215), r.X + 40 * _S, r.Y + 13 * _S);

            if (activo)
                using (Font f = F("Segoe UI", 7.5f, FontStyle.Regular))
                using (SolidBrush b = new SolidBrush(Tenue))
                using (StringFormat fmt = new StringFormat { Alignment = StringAlignment.Far })
                    g.DrawString("activo", f, b, new RectangleF(r.X, r.Y + 16 * _S, r.Width - 26 * _S, 16 * _S), fmt);
        }

        /// <summary>
        /// Returns the first row containing the point, or -1 if none does.
        /// </summary>
        private int FilaEn(int x, int y)
        {
            for (int i = 0; i < _filas.Count; i++)
                if (_filas[i].Contains(x, y)) return i;
            return -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            int previo = _hover;
            // The button is tested first, so a point inside it never counts as a row.
            if (_btnAjustes.Contains(e.X, e.Y)) _hover = -2;
            else _hover = FilaEn(e.X, e.Y);

            if (previo != _hover)
            {
                // The cursor changes only when the hovered target changes; a hand shows for both
                // rows and the button.
                Cursor = (_hover != -1) ? Cursors.Hand : Cursors.Default;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Clears the highlight when the pointer leaves the window.
            if (_hover != -1) { _hover = -1; Cursor = Cursors.Default; Invalidate(); }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (_btnAjustes.Contains(e.X, e.Y))
            {
                AbrirAjustes();
                return;
            }
            int i = FilaEn(e.X, e.Y);
            // The action happens on release; a release outside every row does nothing.
            if (i >= 0) Elegir(i);
        }

        private void AbrirAjustes()
        {
            // Modal; when it returns, Recalcular, LeerEstado and IndiceActivo read Almacen afresh.
            using (VentanaAjustes v = new VentanaAjustes())
                v.ShowDialog(this);

            Recalcular();
            LeerEstado();
            _sel = Almacen.IndiceActivo();
            // Row indices may no longer match the old hover target.
            _hover = -1;
            Invalidate();
        }

        private void Elegir(int i)
        {
            // Keyboard and mouse callers both pass through this range check.
            if (i < 0 || i >= _visibles.Count) return;
            Cursor = Cursors.WaitCursor;
            // If Aplicar throws, the cursor is still restored, but the exception propagates and
            // _sel stays unchanged.
            try { Almacen.Aplicar(_visibles[i]); }
            finally { Cursor = Cursors.Default; }
            _sel = i;
            LeerEstado();
            Invalidate();
        }

        private void LeerEstado()
        {
            _plan = Almacen.PlanActivo();
            PowerStatus ps = SystemInformation.PowerStatus;
            _enchufado = ps.PowerLineStatus == PowerLineStatus.Online;
            // BatteryLifePercent is a fraction, e.g. 0.873 rounds to 87; any result outside 0–100
            // is stored as -1.
            int p = (int)Math.Round(ps.BatteryLifePercent * 100);
            _pct = (p >= 0 && p <= 100) ? p : -1;
        }
    }
}
