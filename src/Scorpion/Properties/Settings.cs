using System.Windows.Media;

namespace Scorpion.Properties
{
    /// <summary>
    /// The program's settings. Nothing changes or saves them but FirmwareUpdateUrl, which has no
    /// address until one is set.
    /// </summary>
    public sealed class Settings
    {
        public static Settings Default { get; } = new Settings();

        /// <summary>
        /// The parameters' descriptions, beside the program.
        /// </summary>
        public string PresetsFile => "Presets.xml";

        public string DefaultControllerName => "Controller";

        /// <summary>
        /// The number of entries the controller's log holds.
        /// </summary>
        public ushort LogMaxSize => 2048;

        public string TemplatesDirectory => "Templates";

        /// <summary>
        /// The address of the firmware update service's list.
        /// </summary>
        public string FirmwareUpdateUrl { get; set; } = "";

        public Color RpmChartColor => Colors.Red;
        public Color ThrottleChartColor => Colors.Green;
        public Color VoltageInputChartColor => Colors.Blue;
        public Color CurrentChartColor => Colors.Orange;
        public Color TemperatureChartColor => Colors.Purple;
        public Color MotorTemperatureChartColor => Colors.Brown;
        public Color CustomChartColor => Colors.DarkCyan;
        public Color FactorCurveColor => Colors.Gray;
        public Color CustomCurveColor => Colors.Red;

        public string VLinkDrvTest32 => "DriverTest32.exe";
        public string VLinkDrvTest64 => "DriverTest64.exe";
        public string VLinkDrvTest32Cmd => "System32\\cmd.exe";
        public string VLinkDrvTest64Cmd => "System32\\cmd.exe";
    }
}
