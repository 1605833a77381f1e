using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace ModoEnergia
{
    public static class Dibujo
    {
        /// <summary>
        /// Turns on anti-aliased shapes and text and returns the same g.
        /// </summary>
        public static Graphics Preparar(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            return g;
        }

        /// <summary>
        /// Draws texto at (x, y) and disposes fuente, which callers make anew for every call.
        /// </summary>
        public static void Texto(Graphics g, string texto, Font fuente, Color color, float x, float y)
        {
            using (fuente)
            using (SolidBrush b = new SolidBrush(color))
                g.DrawString(texto, fuente, b, x, y);
        }
    }
}
