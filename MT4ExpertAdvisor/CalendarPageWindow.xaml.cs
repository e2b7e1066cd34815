/*
 * Displays the calendar page widget in a WebView2 browser. Initialization waits until the window
 * content has rendered. The browser core is then created with the shared temp cache folder, and
 * the widget URL is assembled from the broker key, language, chart, account values and saved
 * symbols id. WebViewHandler is given the browser after each navigation completes and handles each
 * message the page posts. On closing, the handler reference is cleared, the browser disposed and
 * the application shut down.
 */
using MT4ExpertAdvisor.Code;
using Microsoft.Web.WebView2.Core;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;

namespace MT4ExpertAdvisor
{
    public partial class CalendarPageWindow : Window
    {
        public string WindowTitle => Config.NameMap.ContainsKey("Jalrotra Calendar") ? Config.NameMap["Jalrotra Calendar"] : MT4ExpertAdvisor.Resources._Resource.Calendar;
        public CalendarPageWindow() : base()
        {
                InitializeComponent();
                DynamicLogoWindow.SetIcon(this);
            browser.WebMessageReceived += Browser_WebMessageReceived;
            browser.NavigationCompleted += Browser_NavigationCompleted;
        }
        /// <summary>
        /// NavigationCompleted fires for every navigation, so Init runs again after each one, not
        /// only after the first page load.
        /// </summary>
        private void Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            WebViewHandler.Init(browser);
        }

        private void Browser_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            WebViewHandler.HandleMessage(e.WebMessageAsJson);
        }

        protected override async void OnContentRendered(EventArgs e)
        {
            var tempPath = Path.Combine(Path.GetTempPath(), "MTBrowserCache");
            browser.CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties() { UserDataFolder = tempPath };
            await browser.EnsureCoreWebView2Async();
            // SaveSymbols is called here while the URL is built, so it runs each time this window
            // initializes.
            string url = Config.Domain + "/Widgets/Widget?widgetname=CalendarPage&apikey=" + Broker.ApiKey + "&lang=" + Lang.ForWidget + "&ismt5=true&chart=" + App.ParamChart + "&metatraderUserId=" + App.MetatraderUserId + "&symbolsId=" + SymbolsManager.SaveSymbols() + "&timezoneOffset=" + App.TimezoneOffset + "&metatraderServer=" + App.ParamServer + "&balance=" + App.Balance.ToString(CultureInfo.InvariantCulture) + "&equity=" + App.Equity.ToString(CultureInfo.InvariantCulture);
            browser.Source = new Uri(url);
        }
        
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // WebViewHandler holds the control in a static field that all widget windows share.
            WebViewHandler._webView = null;
            browser.Dispose();
            Application.Current.Shutdown();
        }
    }
}
