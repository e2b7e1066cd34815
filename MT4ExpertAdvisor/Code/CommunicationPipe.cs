/*
 * Dispatches text commands arriving on a pipe from the MT4 side, matched by exact text or by
 * prefix. Terminal symbols and candle data are stored on App, order results and candles are pushed
 * into the web view as script, and settings are opened on the UI thread. EXIT ends the process,
 * and any message that matches nothing is sent back unchanged through the base class's Send.
 */
using MT4ExpertAdvisor.Code;
using MT4ExpertAdvisor.Code.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace MT4ExpertAdvisor.Code
{
    public class CommunicationPipe : AbstractPipe
    {
        /// <summary>
        /// Exact-match commands compared with ==, so extra spaces or a different case do not match.
        /// </summary>
        private string EXIT_MESSAGE = "EXIT";
        private string SHOW_SETTINGS_MESSAGE = "SHOW_SETTINGS";

        public CommunicationPipe(string name) : base(name)
        {
        }

        /// <summary>
        /// Checks run in a fixed order and each handled branch returns, so a message reaches Send
        /// only if no rule matched.
        /// </summary>
        protected override async Task HandleMessage(string message)
        {
            if (message == EXIT_MESSAGE)
            {
                WindowFactory.CloseInlineBrowser();
                // The inline browser is closed first, then the process is killed at once, skipping
                // the normal WPF shutdown.
                Process.GetCurrentProcess().Kill();
                return;
            }

            // The terminal's symbols, the same message that the inline browser is sent.
            if (message.StartsWith("ALLSYMBOLS:"))
            {
                App.Symbols = JsonConvert.DeserializeObject<List<SymbolInfo>>(message.Substring("ALLSYMBOLS:".Length));
                // Lookup from symbol name to trade mode; ToDictionary throws if the list repeats a
                // symbol. SymbolsLoaded is set only after both values are assigned.
                App.SymbolTradeMode = App.Symbols.ToDictionary(s => s.Symbol, s => s.TradeMode);
                App.SymbolsLoaded = true;
                return;
            }

            if (message.StartsWith("ORDERRESULT:"))
            {
                var orderResult = message.Substring("ORDERRESULT:".Length);
                // Dispatcher.Invoke runs the lambda on the UI thread and returns its Task, which
                // is awaited; with no web view a completed task is used. The payload is inserted
                // into the script as it is, so it must be a JavaScript expression.
                await Application.Current.Dispatcher.Invoke(async () =>
                    await (WebViewHandler._webView?.ExecuteScriptAsync($"window.orderResult = {orderResult};") ?? Task.CompletedTask));
                Logger.Log(message);
                return;
            }

            if (message.StartsWith("IGNORE:"))
            {
                Logger.Log(message.Substring("IGNORE:".Length));
                return;
            }

            if (message.StartsWith("MTSTATE:"))
            {
                Logger.Log(message);
                return;
            }

            if (message.StartsWith("CANDLEDATA:"))
            {
                // Format is CANDLEDATA:<symbol>:<data>; e.g. CANDLEDATA:EURUSD:[...] gives symbol
                // EURUSD and data starting at index 11 + 6 + 1 = 18. A message without the second
                // colon makes Substring throw.
                var symbol = message.Substring("CANDLEDATA:".Length);
                symbol = symbol.Substring(0, symbol.IndexOf(":"));
                App.mtCandles[symbol] = message.Substring("CANDLEDATA:".Length + (symbol.Length + 1));
                await Application.Current.Dispatcher.Invoke(async () => await (WebViewHandler._webView?.ExecuteScriptAsync($"window.candlesData['{symbol}'] = {App.mtCandles[symbol]};") ?? Task.CompletedTask));
                return;
            }

            if (message == SHOW_SETTINGS_MESSAGE)
            {
                try
                {
                    // Invoke blocks until the window is created on the UI thread, and errors from
                    // it are shown in a message box.
                    Application.Current.Dispatcher.Invoke(() =>
                    { SettingsWindow.CreateAndOpen(); });
                }
                catch (Exception e)
                {
                    System.Windows.MessageBox.Show(e.Message);
                }

                return;
            }

            await Send(message);
        }
    }
}
