/*
 * Per-widget preferences that SettingsManager persists; price protection starts enabled.
 */
namespace MT4ExpertAdvisor.Code.Model
{
    public class Settings
    {
        public bool IsSeparateWindow { get; set; }
        /// <summary>
        /// A new Settings, or JSON without this property, leaves it true.
        /// </summary>
        public bool IsVolumeChangePriceProtectionEnabled { get; set; } = true;
    }
}
