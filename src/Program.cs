using System;
using System.Windows.Forms;

namespace ModoEnergia
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new Ventana());
        }
    }
}
