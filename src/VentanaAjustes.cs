/*
 * Lets the user add and remove modes, each a name paired with one of the machine's power plans and
 * a colour. The machine's plans are read once, fill the drop-down and turn stored plan keys into
 * names for the list. Adding or removing changes Almacen.Modos, saves it at once and then rebuilds
 * the list from it. The list is always rebuilt in the same order as Almacen.Modos, so a list index
 * is also an index into Almacen.Modos.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ModoEnergia
{
    /// <summary>
    /// Modal dialog that adds and removes modes; every change is kept in Almacen.Modos and saved.
    /// </summary>
    public sealed class VentanaAjustes : Form
    {
        private readonly ListBox _lista = new ListBox();
        private readonly TextBox _nombre = new TextBox();
        private readonly ComboBox _planes = new ComboBox();
        private readonly Button _color = new Button();
        private readonly Button _anadir = new Button();
        private readonly Button _quitar = new Button();
        /// <summary>
        /// Read once when the dialog is built, so plans that appear while it is open are not
        /// offered until it is reopened.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _planesMaquina = Almacen.Planes();
        /// <summary>
        /// Colour of the next mode; a fixed blue until one is picked.
        /// </summary>
        private Color _elegido = Color.FromArgb(86, 156, 214);

        public VentanaAjustes()
        {
            Text = "Ajustes";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Ventana.Fondo;
            ForeColor = Ventana.Texto;
            ClientSize = new Size(360, 262);

            _lista.SetBounds(12, 12, 336, 160);
            _nombre.SetBounds(12, 184, 160, 24);
            _planes.SetBounds(180, 184, 168, 24);
            _planes.DropDownStyle = ComboBoxStyle.DropDownList;
            // Items are the plan pairs themselves, so the list shows each pair's Value while the
            // Key stays available to Anadir.
            _planes.DisplayMember = "Value";
            foreach (KeyValuePair<string, string> p in _planesMaquina) _planes.Items.Add(p);
            _color.SetBounds(12, 220, 100, 28);
            _color.Text = "Color…";
            _anadir.SetBounds(120, 220, 110, 28);
            _anadir.Text = "Añadir";
            _quitar.SetBounds(238, 220, 110, 28);
            _quitar.Text = "Quitar";
            Controls.AddRange(new Control[] { _lista, _nombre, _planes, _color, _anadir, _quitar });

            // Runs after AddRange so all six controls get the theme; the colour button is then set
            // back to the chosen colour.
            foreach (Control c in Controls)
            {
                c.BackColor = Ventana.Hover;
                c.ForeColor = ForeColor;
                if (c is Button b) b.FlatStyle = FlatStyle.Flat;
            }
            _color.BackColor = _elegido;

            _color.Click += (s, e) =>
            {
                // The picker opens on the current colour; if it is cancelled, both the field and
                // the button keep their old colour.
                using (ColorDialog d = new ColorDialog { Color = _elegido })
                    if (d.ShowDialog(this) == DialogResult.OK) _color.BackColor = _elegido = d.Color;
            };
            _anadir.Click += (s, e) => Anadir();
            _quitar.Click += (s, e) => Quitar();
            Listar();
        }

        private void Anadir()
        {
            string nombre = _nombre.Text.Trim();
            // An empty name or no chosen plan adds nothing.
            if (nombre.Length == 0 || _planes.SelectedItem == null) return;
            // Only the pair's Key is stored in the mode; its Value is just for display.
            string plan = ((KeyValuePair<string, string>)_planes.SelectedItem).Key;
            Almacen.Modos.Add(new Modo { Nombre = nombre, Plan = plan, Color = _elegido });
            Almacen.Guardar();
            // Only the name is cleared, so the plan and colour stay ready for the next mode.
            _nombre.Clear();
            Listar();
        }

        private void Quitar()
        {
            if (_lista.SelectedIndex < 0) return;
            // Valid because Listar adds exactly one item per mode, in order.
            Almacen.Modos.RemoveAt(_lista.SelectedIndex);
            Almacen.Guardar();
            Listar();
        }

        private void Listar()
        {
            _lista.Items.Clear();
            // When no key matches, ignoring case, Find returns a default pair whose Value is null,
            // so the stored key is shown instead.
            foreach (Modo m in Almacen.Modos)
            {
                // A plan the machine no longer has shows as its GUID.
                string plan = _planesMaquina.Find(p => string.Equals(p.Key, m.Plan, StringComparison.OrdinalIgnoreCase)).Value ?? m.Plan;
                _lista.Items.Add(m.Nombre + "   ·   " + plan);
            }
        }
    }
}
