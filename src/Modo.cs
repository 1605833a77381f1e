using System.Drawing;

namespace ModoEnergia
{
    /// <summary>
    /// One of the user's power modes; Plan is the GUID of the Windows power plan it switches to.
    /// </summary>
    public sealed class Modo
    {
        public string Nombre { get; set; }
        public string Plan { get; set; }
        public Color Color { get; set; }
    }
}
