using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows;
using MT4ExpertAdvisor.Code.Model;
using MT4ExpertAdvisor.Resources;

namespace MT4ExpertAdvisor.Code
{
    public static class AppVersion
    {
        /// <summary>
        /// When the service serves a newer version than this program's, offers the update; on yes,
        /// downloads the installer, starts it and shuts down. A failure is logged and the program
        /// goes on.
        /// </summary>
        public static void Check()
        {
            try
            {
                using var wc = new WebClient();
                var served = Version.Parse(wc.DownloadString(Config.AppVersionUrl).Trim().Trim('"'));
                if (served <= Assembly.GetEntryAssembly().GetName().Version
                    || MessageBox.Show(string.Format(_Resource.UpdateAvailable, Config.BrandName), Config.BrandName, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    return;

                var installer = Path.Combine(Path.GetTempPath(), "MT4ExpertAdvisorSetup.exe");
                wc.DownloadFile(string.Format(Config.Blob, Broker.ApiKey, Config.Installer == BuildParam.Full), installer);
                Process.Start(installer);
                Application.Current.Shutdown();
            }
            catch (Exception e)
            {
                Logger.Log(e.Message);
            }
        }
    }
}
