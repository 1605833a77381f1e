// Stand-in for SystemInformation.PowerStatus, which Mono's Windows Forms leaves unimplemented on
// X11: read from Linux's power-supply folder, or the folder named by MODOENERGIA_POWER_SUPPLY.
using System;
using System.IO;
using System.Windows.Forms;

namespace ModoEnergia
{
    internal static class SystemInformation
    {
        public static PowerStatus PowerStatus
        {
            get { return new PowerStatus(); }
        }
    }

    /// <summary>
    /// With no battery or adapter it answers as Windows does for unknown: 255 and Unknown.
    /// </summary>
    internal sealed class PowerStatus
    {
        public PowerLineStatus PowerLineStatus { get; } = PowerLineStatus.Unknown;
        public float BatteryLifePercent { get; } = 255;

        public PowerStatus()
        {
            string carpeta = Environment.GetEnvironmentVariable("MODOENERGIA_POWER_SUPPLY") ?? "/sys/class/power_supply";
            if (!Directory.Exists(carpeta)) return;
            foreach (string d in Directory.GetDirectories(carpeta))
            {
                string capacidad = Path.Combine(d, "capacity"), enLinea = Path.Combine(d, "online");
                if (File.Exists(capacidad))
                    BatteryLifePercent = int.Parse(File.ReadAllText(capacidad).Trim()) / 100f;
                if (File.Exists(enLinea))
                    PowerLineStatus = File.ReadAllText(enLinea).Trim() == "1" ? PowerLineStatus.Online : PowerLineStatus.Offline;
            }
        }
    }
}
