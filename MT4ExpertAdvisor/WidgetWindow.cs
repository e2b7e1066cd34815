using MT4ExpertAdvisor.Code;
using MT4ExpertAdvisor.Code.Model;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace MT4ExpertAdvisor
{
    /// <summary>
    /// The window of a widget that loads the same page as the widget's inline branch in
    /// WindowFactory.CreateWidget. Each such window's XAML holds the WebView2, which its
    /// constructor hands to Attach after InitializeComponent.
    /// </summary>
    public class WidgetWindow : Window
    {
        private readonly Widget _widget;
        private readonly string _nameKey;
        private readonly string _resourceTitle;
        private WebView2 _browser;

        /// <summary>
        /// Falls back to the localized resource title when the registry name map has no entry for
        /// this window's key.
        /// </summary>
        public string WindowTitle => Config.NameMap.ContainsKey(_nameKey) ? Config.NameMap[_nameKey] : _resourceTitle;

        protected WidgetWindow(Widget widget, string nameKey, string resourceTitle)
        {
            _widget = widget;
            _nameKey = nameKey;
            _resourceTitle = resourceTitle;
        }

        protected void Attach(WebView2 browser)
        {
            _browser = browser;
            DynamicLogoWindow.SetIcon(this);
            browser.WebMessageReceived += Browser_WebMessageReceived;
            browser.NavigationCompleted += Browser_NavigationCompleted;
            Closing += Window_Closing;
        }

        private void Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            WebViewHandler.Init(_browser);
        }

        private void Browser_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            WebViewHandler.HandleMessage(e.WebMessageAsJson);
        }

        /// <summary>
        /// The user data folder must be set before EnsureCoreWebView2Async, because creation
        /// properties are read only when the core is created.
        /// </summary>
        protected override async void OnContentRendered(EventArgs e)
        {
            var tempPath = Path.Combine(Path.GetTempPath(), "MTBrowserCache");
            _browser.CreationProperties = new CoreWebView2CreationProperties() { UserDataFolder = tempPath };
            await _browser.EnsureCoreWebView2Async();
            _browser.Source = new Uri(WindowFactory.WidgetUrl(_widget));
        }

        /// <summary>
        /// Closing this window shuts down the whole application.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Clears the shared handler's view before disposing so later calls do not reach a
            // disposed control.
            WebViewHandler._webView = null;
            _browser.Dispose();
            Application.Current.Shutdown();
        }
    }
}
