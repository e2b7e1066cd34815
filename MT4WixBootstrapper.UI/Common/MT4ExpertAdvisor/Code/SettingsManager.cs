using System.IO;
using Newtonsoft.Json;
using Settings = MT4ExpertAdvisor.Code.Model.Settings;
using Widget = MT4ExpertAdvisor.Code.Model.Widget;

namespace MT4WixBootstrapper.UI.Common.MT4ExpertAdvisor.Code
{
	/// <summary>
	/// The installer's side of the program's SettingsManager: the same file in the temp folder,
	/// "{Widget}_WidgetSettings.json", for the widget it is given.
	/// </summary>
	public static class SettingsManager
	{
		private static string FilePath(Widget widget) => Path.Combine(Path.GetTempPath(), $"{widget}_WidgetSettings.json");

		/// <summary>
		/// A missing or unreadable file yields default settings.
		/// </summary>
		public static Settings GetSettings(Widget widget)
		{
			try
			{
				if (File.Exists(FilePath(widget)))
					return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(FilePath(widget)));
			}
			catch
			{
			}

			return new Settings();
		}

		/// <summary>
		/// Write errors are ignored, leaving any previous file in place.
		/// </summary>
		public static void SaveSettings(Widget widget, Settings settings)
		{
			try
			{
				File.WriteAllText(FilePath(widget), JsonConvert.SerializeObject(settings));
			}
			catch { }
		}
	}
}
