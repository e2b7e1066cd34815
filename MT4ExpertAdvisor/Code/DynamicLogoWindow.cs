using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace MT4ExpertAdvisor.Code
{
    /// <summary>
    /// Gives a window the broker's logo, which the installer writes as icons\{API key}.png beside
    /// the program.
    /// </summary>
    public static class DynamicLogoWindow
    {
        public static void SetIcon(Window window)
        {
            var icon = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "icons", $"{Broker.ApiKey}.png");
            if (File.Exists(icon))
                window.Icon = BitmapFrame.Create(new Uri(icon));
        }
    }
}
