using MT4ExpertAdvisor.Code;
using MT4ExpertAdvisor.Code.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace MT4ExpertAdvisor
{
    /// <summary>
    /// The program that the terminal starts beside a chart, with the chart's details as Name=Value
    /// arguments. It serves the chart's pipes, checks the stored API key, opens the widget and runs,
    /// with or without a window of its own, until the terminal sends EXIT.
    /// </summary>
    public partial class App : Application
    {
        public static Widget ParamWidget;
        public static string ParamSymbol;
        public static string ParamChart;
        public static string ParamServer;
        public static string ParamLang;
        public static string ParamCurrency;
        /// <summary>
        /// Symbol names joined by "|||".
        /// </summary>
        public static string ParamAllSymbols;
        public static string ParamMarketWatchSymbols = "";
        /// <summary>
        /// The chart window's handle; the pipes' names carry it.
        /// </summary>
        public static string HandleId;
        public static string MetatraderUserId;
        public static string MetatraderUserName;
        public static int AccountTradeMode;
        public static decimal Balance;
        public static decimal Equity;
        public static string TimezoneOffset;
        /// <summary>
        /// The terminal's symbols, from its ALLSYMBOLS message.
        /// </summary>
        public static List<SymbolInfo> Symbols = new List<SymbolInfo>();
        public static Dictionary<string, SymbolTradeMode> SymbolTradeMode = new Dictionary<string, SymbolTradeMode>();
        public static volatile bool SymbolsLoaded;
        /// <summary>
        /// Each symbol's candles as the terminal sent them, in JSON.
        /// </summary>
        public static Dictionary<string, string> mtCandles = new Dictionary<string, string>();
        public static CommunicationPipe CommunicationPipe;
        public static InlineBrowserPipe InlineBrowserPipe;
        private static PricePipe _pricePipe;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            foreach (var argument in e.Args)
            {
                var parts = argument.Split(new[] { '=' }, 2);
                SetParameter(parts[0], parts.Length > 1 ? parts[1] : "");
            }
            CommunicationPipe = new CommunicationPipe($"Communication{HandleId}");
            _pricePipe = new PricePipe($"Price{HandleId}");

            var access = string.IsNullOrEmpty(Broker.ApiKey) ? CheckAccessResult.ShowLogin : Broker.CheckAccess(Broker.ApiKey);
            if (access == CheckAccessResult.ShowLogin)
            {
                new LoginWindow().Show();
            }
            else if (access == CheckAccessResult.Success)
            {
                // The same steps as LoginWindow's after its check.
                AppVersion.Check();
                Symbol.Load();
                WindowFactory.Show();
            }
            else
            {
                Shutdown();
            }
        }

        private static void SetParameter(string name, string value)
        {
            switch (name)
            {
                case "Widget": ParamWidget = (Widget)Enum.Parse(typeof(Widget), value, true); break;
                case "Symbol": ParamSymbol = value; break;
                case "Chart": ParamChart = value; break;
                case "Server": ParamServer = value; break;
                case "Lang": ParamLang = value; break;
                case "Currency": ParamCurrency = value; break;
                case "MarketWatchSymbols": ParamMarketWatchSymbols = value; break;
                case "HandleId": HandleId = value; break;
                case "MetatraderUserId": MetatraderUserId = value; break;
                case "MetatraderUserName": MetatraderUserName = value; break;
                case "AccountTradeMode": AccountTradeMode = int.Parse(value); break;
                case "Balance": Balance = decimal.Parse(value, CultureInfo.InvariantCulture); break;
                case "Equity": Equity = decimal.Parse(value, CultureInfo.InvariantCulture); break;
                case "TimezoneOffset": TimezoneOffset = value; break;
            }
        }
    }
}
