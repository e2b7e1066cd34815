/*
 * Supplies process-wide settings for the advisor, read lazily from one registry key under the
 * current user and cached in static fields. Domain is the base for the service URLs. BrandName and
 * NameMap supply display names, and the two GetExpertAdvisor methods turn a Widget value into a
 * branded name looked up in NameMap or a fixed base name. Once a value has been read it stays
 * cached for the life of the process. Only the NameMap setter can replace a cached value.
 */
using MT4ExpertAdvisor.Code.Model;
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace MT4ExpertAdvisor
{
    public static class Config
    {
        /// <summary>
        /// The registry is read on first access only. Later changes to the registry value are not
        /// seen until the process restarts.
        /// </summary>
        public static string Domain
        {
            get
            {
                if (_domain == null)
                {
                    // A trailing slash is trimmed, so a stored value "abc/" becomes "abc". A
                    // missing value falls back to the default domain.
                    _domain = ((string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\JalrotraExpertAdvisor\MT4", "Domain" , null)) ?.TrimEnd('/') ?? "https://dashboard.widgets.example";
                }
                return _domain;
            }
        }
        /// <summary>
        /// These fields are fixed when Config is first used. They call Domain during type
        /// initialization, and _domain has no initializer of its own, so the value cached then is
        /// not overwritten afterwards.
        /// </summary>
        public static string SynonymsUrl = $"{Domain}/metatrader/GetSynonymsAndSignalCenterSymbols";
        public static string AppVersionUrl = $"{Domain}/metatrader/getmt4appversion";
        public static string SaveSymbolsUrl = $"{Domain}/metatrader/saveusersymbols";
        public static string BrokerServerUrl = $"{Domain}/permission/checkmt4brokerwidgetsaccess";
        /// <summary>
        /// A format string with {0} for the API key and {1} for the full flag. Unlike the URLs
        /// above, it does not use Domain.
        /// </summary>
        public static string Blob = "https://dashboard.widgets.example/metatrader/downloadmt4installer?apiKey={0}&isFull={1}";
        public static string FailedSymbolUrl = $"{Domain}/assetIqFailure";
        public static BuildParam Installer = BuildParam.Full;

        public static bool LoggingEnabled
        {
            get
            {
                if(_loggingEnabled==null)
                {
                    // Only a DWORD value of exactly 1 turns logging on. A missing key, a missing
                    // value or a non-integer value all give false.
                    _loggingEnabled = ((Registry.GetValue(@"HKEY_CURRENT_USER\Software\JalrotraExpertAdvisor\MT4", "LoggingEnabled", 0) as int? ?? 0) == 1);
                }
                return _loggingEnabled.Value;
            }
        }
        static string _domain;
        public static string BrandName
        {
            get
            {
                if (_brandName == null)
                {
                    // Like Domain, trailing slashes are trimmed. A missing value falls back to the
                    // resource's default brand.
                    _brandName = ((string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\JalrotraExpertAdvisor\MT4", "BrandName", null)) ?.TrimEnd('/') ?? Resources._Resource.DefaultBrand;
                }
                return _brandName;
            }
        }
        private static string _brandName;
        private static bool?  _loggingEnabled;
        public static Dictionary<string, string> _nameMap;
        public static Dictionary<string, string> NameMap
        {
            get
            {
                if(_nameMap==null)
                {
                    string nameMapStr = null;
                    try
                    {
                        // If the registry key is missing, GetValue returns null and ToString
                        // throws. The empty catch then leaves nameMapStr null, so the default map
                        // below is used.
                        nameMapStr = Registry.GetValue(@"HKEY_CURRENT_USER\Software\JalrotraExpertAdvisor\MT4", "NameMap", "").ToString();
                    }
                    catch { }
                    if (!string.IsNullOrEmpty(nameMapStr))
                    {
                        // The registry JSON replaces the whole map. Any key it omits makes the
                        // matching indexer lookup in GetExpertAdvisorName throw, which is why the
                        // windows check ContainsKey first.
                        _nameMap = JsonConvert.DeserializeObject<Dictionary<string, string>>(nameMapStr);
                    }
                    else
                    {
                        // The default maps each key to itself. "Jalrotra Research Terminal " with a
                        // trailing space is a separate key from the one without it.
                        _nameMap = new Dictionary<string, string>
                        {
                            {"Jalrotra Calendar","Jalrotra Calendar"},
                            {"Jalrotra Dow Jones News","Jalrotra Dow Jones News"},
                            {"Jalrotra Linear Gauge","Jalrotra Linear Gauge"},
                            {"Jalrotra Market Alerts","Jalrotra Market Alerts"},
                            {"Jalrotra Research Terminal","Jalrotra Research Terminal"},
                            {"Signal Centre Trade Ideas","Signal Centre Trade Ideas"},
                            {"Jalrotra Trading Widgets","Jalrotra Trading Widgets"},
                            {"Jalrotra Events","Jalrotra Events"},
                            {"Jalrotra AnalysisIQ","Jalrotra AnalysisIQ"},
                            {"Jalrotra AssetIQ","Jalrotra AssetIQ"},
                            {"Jalrotra Research Terminal ","Jalrotra Research Terminal "},
                            {"Jalrotra Assets Overview","Jalrotra Assets Overview"}
                        };
                    }
                }
                return _nameMap;
            }
            // Assigning replaces the cached map and skips the registry read. Assigning null makes
            // the next get read the registry again.
            set => _nameMap = value;
        }
        /// <summary>
        /// Maps each Widget value to its NameMap key. JalrotraResearchTerminal uses the key with a
        /// trailing space. Values not listed return null.
        /// </summary>
        public static string GetExpertAdvisorName(Widget widget)
        {
            switch (widget)
            {
                case Widget.CalendarPage: return NameMap["Jalrotra Calendar"];
                case Widget.DowJonesNews: return NameMap["Jalrotra Dow Jones News"];
                case Widget.LinearGauge: return NameMap["Jalrotra Linear Gauge"];
                case Widget.MarketAlerts: return NameMap["Jalrotra Market Alerts"];
                case Widget.ResearchTerminal: return NameMap["Jalrotra Research Terminal"];
                case Widget.SignalCenter: return NameMap["Signal Centre Trade Ideas"];
                case Widget.EventsPage: return NameMap["Jalrotra Events"];
                case Widget.None: return NameMap["Jalrotra Trading Widgets"];
                case Widget.AnalysisIQ: return NameMap["Jalrotra AnalysisIQ"];
                case Widget.AssetIQ: return NameMap["Jalrotra AssetIQ"];
                case Widget.JalrotraResearchTerminal: return NameMap["Jalrotra Research Terminal "];
                case Widget.AssetsOverview: return NameMap["Jalrotra Assets Overview"];
                default: return null;
            }
        }
        /// <summary>
        /// Fixed, unbranded names that do not depend on the registry. JalrotraResearchTerminal keeps
        /// a trailing space here too.
        /// </summary>
        public static string GetExpertAdvisorBaseName(Widget widget)
        {
            // Values outside the listed cases return null, as in GetExpertAdvisorName.
            switch (widget)
            {
                case Widget.CalendarPage: return "Calendar";
                case Widget.DowJonesNews: return "Dow Jones News";
                case Widget.LinearGauge: return "Linear Gauge";
                case Widget.MarketAlerts: return "Market Alerts";
                case Widget.ResearchTerminal: return "Research Terminal";
                case Widget.SignalCenter: return "Signal Centre Trade Ideas";
                case Widget.EventsPage: return "Events";
                case Widget.None: return "Trading Widgets";
                case Widget.AnalysisIQ: return "AnalysisIQ";
                case Widget.AssetIQ: return "AssetIQ";
                case Widget.JalrotraResearchTerminal: return "Research Terminal ";
                case Widget.AssetsOverview: return "Assets Overview";
                default: return null;
            }
        }
    }
}
