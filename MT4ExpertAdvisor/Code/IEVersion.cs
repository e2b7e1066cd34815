/*
 * Reads the installed Internet Explorer version from the local-machine registry once, then warns
 * the user when it does not match the accepted prefixes.
 */
using System;
using System.IO.Pipes;
using Microsoft.Win32;
using MT4ExpertAdvisor.Code;
using MT4ExpertAdvisor.Resources;
using System.Windows;

namespace MT4ExpertAdvisor.Code
{
    internal class IEVersion
    {
        private static string _ieVersion;

        public static void Get()
        {
            try
            {
                // A missing key leaves the version null; a missing Version value makes ToString
                // throw, which the empty catch absorbs.
                using var ieKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer");
                if (ieKey != null)
                    _ieVersion = ieKey.GetValue("Version").ToString();
            }
            catch { }
            finally
            {
                // An empty value is treated as unknown, the same as null.
                if (_ieVersion == string.Empty)
                    _ieVersion = null;
            }
        }

        public static void Check()
        {
            // Get must run first; null, or any version not starting with 9.11 or 10., shows the
            // message with the brand name filled in.
            if (_ieVersion == null || (!_ieVersion.StartsWith("9.11") && !_ieVersion.StartsWith("10.")))
                MessageBox.Show(string.Format(_Resource.IE11Required, Config.BrandName));
        }
    }
}
