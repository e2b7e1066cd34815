using System.Linq;
using Microsoft.Web.WebView2.Wpf;
using MT4ExpertAdvisor.Code.Model;
using Newtonsoft.Json;

namespace MT4ExpertAdvisor.Code
{
    /// <summary>
    /// The widget window's browser, shared with the pipes, which update the page's objects.
    /// </summary>
    public static class WebViewHandler
    {
        public static WebView2 _webView;

        /// <summary>
        /// Keeps the view and primes the page with the account and the candles received so far.
        /// The candles are JSON already, so they go in as they are.
        /// </summary>
        public static async void Init(WebView2 webView)
        {
            _webView = webView;
            var userData = new UserAccountData { Currency = App.ParamCurrency, TradeMode = App.AccountTradeMode, Balance = App.Balance };
            var candles = string.Join(",", App.mtCandles.Select(c => $"{JsonConvert.SerializeObject(c.Key)}: {c.Value}"));
            await webView.ExecuteScriptAsync($"window.userData = {JsonConvert.SerializeObject(userData)}; window.candlesData = {{{candles}}};");
        }

        /// <summary>
        /// What the page posts, such as an order, goes to the terminal.
        /// </summary>
        public static void HandleMessage(string json)
        {
            _ = App.CommunicationPipe.Send(json);
        }
    }
}
