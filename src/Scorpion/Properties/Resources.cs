/*
 * Gives typed access to the program's localised texts through one shared ResourceManager, and to
 * the alarm sound as an embedded resource stream. Each string property looks up a key equal to its
 * own name, in Culture, on every read. Because nothing is cached here, a change to Culture shows
 * up on the next read of any property.
 */
using System.Globalization;
using System.IO;
using System.Resources;

namespace Scorpion.Properties
{
    /// <summary>
    /// The program's texts (Resources.resx) and its alarm sound.
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// The base name must match the name of the embedded resources; if it does not, every
        /// string lookup throws MissingManifestResourceException.
        /// </summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager("Scorpion.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// While this is null, which is the default, each lookup uses the thread's current UI
        /// culture. A culture that has been set falls back to the neutral resources for any key it
        /// lacks.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// The sound of the timer's alarm (a WAV file).
        /// </summary>
        public static Stream AlarmSound => typeof(Resources).Assembly.GetManifestResourceStream("Scorpion.Properties.AlarmSound.wav");

        /// <summary>
        /// GetString returns null for a key the resource set does not hold, so a mistyped or
        /// removed key gives a null text rather than an exception.
        /// </summary>
        public static string ActionConfirm => ResourceManager.GetString("ActionConfirm", Culture);
        public static string Active => ResourceManager.GetString("Active", Culture);
        public static string AllRecords => ResourceManager.GetString("AllRecords", Culture);
        public static string AreYouSure => ResourceManager.GetString("AreYouSure", Culture);
        public static string ByFactor => ResourceManager.GetString("ByFactor", Culture);
        public static string Calibration3Dot => ResourceManager.GetString("Calibration3Dot", Culture);
        public static string CalibrationComplete => ResourceManager.GetString("CalibrationComplete", Culture);
        public static string CalibrationFailure => ResourceManager.GetString("CalibrationFailure", Culture);
        public static string CannotClosePort => ResourceManager.GetString("CannotClosePort", Culture);
        public static string CannotOpenPort => ResourceManager.GetString("CannotOpenPort", Culture);
        /// <summary>
        /// CommandFraming uses this text as the message of the TimeoutException thrown when a reply
        /// comes back short.
        /// </summary>
        public static string CannotReadPort => ResourceManager.GetString("CannotReadPort", Culture);
        public static string CannotWritePort => ResourceManager.GetString("CannotWritePort", Culture);
        public static string CheckingFirmwareUpdate => ResourceManager.GetString("CheckingFirmwareUpdate", Culture);
        public static string CheckingFirmwareUpdateDone => ResourceManager.GetString("CheckingFirmwareUpdateDone", Culture);
        public static string CheckingFirmwareUpdateError => ResourceManager.GetString("CheckingFirmwareUpdateError", Culture);
        public static string ClearingLog => ResourceManager.GetString("ClearingLog", Culture);
        public static string ConfigurationLoaded => ResourceManager.GetString("ConfigurationLoaded", Culture);
        public static string ConfigurationLoadingFailure => ResourceManager.GetString("ConfigurationLoadingFailure", Culture);
        /// <summary>
        /// The key is looked up exactly as spelled here; renaming the resx entry without renaming
        /// the property turns this into a null-returning lookup.
        /// </summary>
        public static string ConfigurationResetTheDefault => ResourceManager.GetString("ConfigurationResetTheDefault", Culture);
        public static string ConfigurationResetToDefaultFailure => ResourceManager.GetString("ConfigurationResetToDefaultFailure", Culture);
        public static string ConfigurationSaved => ResourceManager.GetString("ConfigurationSaved", Culture);
        public static string ConfigurationSavingFailure => ResourceManager.GetString("ConfigurationSavingFailure", Culture);
        public static string Connected => ResourceManager.GetString("Connected", Culture);
        /// <summary>
        /// ConnectionDialog shows this text in its status line both while searching and while
        /// opening a controller.
        /// </summary>
        public static string Connecting => ResourceManager.GetString("Connecting", Culture);
        public static string ConnectionNotEstablished => ResourceManager.GetString("ConnectionNotEstablished", Culture);
        /// <summary>
        /// Property name and key must stay identical, because each property passes its own name as
        /// a literal string.
        /// </summary>
        public static string CurrentA => ResourceManager.GetString("CurrentA", Culture);
        public static string Disconnected => ResourceManager.GetString("Disconnected", Culture);
        public static string Disconnecting => ResourceManager.GetString("Disconnecting", Culture);
        public static string Disconnection => ResourceManager.GetString("Disconnection", Culture);
        public static string DisconnectionFailure => ResourceManager.GetString("DisconnectionFailure", Culture);
        public static string InputVoltageV => ResourceManager.GetString("InputVoltageV", Culture);
        public static string InstallFirmwareUpdate => ResourceManager.GetString("InstallFirmwareUpdate", Culture);
        public static string InstallFirmwareUpdateDone => ResourceManager.GetString("InstallFirmwareUpdateDone", Culture);
        public static string InstallFirmwareUpdateError => ResourceManager.GetString("InstallFirmwareUpdateError", Culture);
        public static string LoadingConfiguration => ResourceManager.GetString("LoadingConfiguration", Culture);
        public static string LoadingConfigurationFailure => ResourceManager.GetString("LoadingConfigurationFailure", Culture);
        public static string LoadingLog => ResourceManager.GetString("LoadingLog", Culture);
        public static string LoadingLogFailure => ResourceManager.GetString("LoadingLogFailure", Culture);
        public static string LogCleared => ResourceManager.GetString("LogCleared", Culture);
        public static string LogClearingFailure => ResourceManager.GetString("LogClearingFailure", Culture);
        public static string LogLoaded => ResourceManager.GetString("LogLoaded", Culture);
        public static string LogLoadingFailure => ResourceManager.GetString("LogLoadingFailure", Culture);
        public static string LogSaved => ResourceManager.GetString("LogSaved", Culture);
        public static string MotorTemperatureC => ResourceManager.GetString("MotorTemperatureC", Culture);
        public static string RPM => ResourceManager.GetString("RPM", Culture);
        public static string Records1 => ResourceManager.GetString("Records1", Culture);
        public static string ResetConfigurationToDefault => ResourceManager.GetString("ResetConfigurationToDefault", Culture);
        public static string SavingConfiguration => ResourceManager.GetString("SavingConfiguration", Culture);
        public static string SavingConfigurationFailure => ResourceManager.GetString("SavingConfigurationFailure", Culture);
        public static string SavingLog => ResourceManager.GetString("SavingLog", Culture);
        public static string SavingLogFailure => ResourceManager.GetString("SavingLogFailure", Culture);
        public static string TemperatureC => ResourceManager.GetString("TemperatureC", Culture);
        /// <summary>
        /// Nothing here enumerates the resource set, so a new text needs both a resx entry and a
        /// property of this form.
        /// </summary>
        public static string Throttle => ResourceManager.GetString("Throttle", Culture);
    }
}
