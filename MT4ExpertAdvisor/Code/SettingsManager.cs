/*
 * Loads and saves the widget Settings as JSON in the user's temp folder, one file per
 * App.ParamWidget value. Both methods swallow every error: a missing, unreadable or malformed file
 * yields default Settings, and a failed save is ignored.
 */
using MT4ExpertAdvisor.Code.Model;
using Newtonsoft.Json;
using System.IO;

namespace MT4ExpertAdvisor.Code
{
    public class SettingsManager
    {
        /// <summary>
        /// The widget value is formatted by name, e.g. MarketAlerts gives
        /// MarketAlerts_WidgetSettings.json.
        /// </summary>
        private static string FileName => $"{App.ParamWidget}_WidgetSettings.json";

        public static Settings GetSettings()
        {
            try
            {
                var filePath = Path.Combine(Path.GetTempPath(), FileName);
                if (File.Exists(filePath))
                {
                    var jsonData = File.ReadAllText(filePath);
                    // Properties absent from the JSON keep their defaults, so
                    // IsVolumeChangePriceProtectionEnabled stays true when the file lacks it.
                    return JsonConvert.DeserializeObject<Settings>(jsonData);
                }
            }
            catch
            {
            }

            return new Settings();
        }

        public static void SaveSettings(Settings settings)
        {
            try
            {
                var filePath = Path.Combine(Path.GetTempPath(), FileName);
                // Overwrites the whole file; if the write fails the error is ignored.
                File.WriteAllText(filePath, JsonConvert.SerializeObject(settings));
            }
            catch { }
        }
    }
}
