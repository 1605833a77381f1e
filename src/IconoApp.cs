/*
 * Extracts the icon associated with the running executable once and caches it; a failed extraction
 * leaves null and is retried next call.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ModoEnergia
{
    public static class IconoApp
    {
        private static Icon _cache;

        public static Icon Obtener()
        {
            if (_cache != null) return _cache;
            try { _cache = Icon.ExtractAssociatedIcon(Application.ExecutablePath); }
            catch { }
            return _cache;
        }
    }
}
