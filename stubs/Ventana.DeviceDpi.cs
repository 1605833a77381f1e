// Stand-in for Control.DeviceDpi, which Mono's Windows Forms lacks: the window's own Graphics.DpiX.
using System.Drawing;

namespace ModoEnergia
{
    public sealed partial class Ventana
    {
        private new int DeviceDpi
        {
            get { using (Graphics g = CreateGraphics()) return (int)g.DpiX; }
        }
    }
}
