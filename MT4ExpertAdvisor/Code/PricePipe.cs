/*
 * Receives tracked-symbol price updates on a pipe and merges them into the web view's JavaScript
 * state; every other message is ignored.
 */
using MT4ExpertAdvisor.Code;
using MT4ExpertAdvisor.Code.Model;
using MT4ExpertAdvisor.Resources;
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Windows;

namespace MT4ExpertAdvisor.Code
{
    public class PricePipe : AbstractPipe
    {
        public PricePipe(string name) : base(name)
        {
        }

        protected override async Task HandleMessage(string message)
        {
            if (message.StartsWith("TRACKEDSYMBOLSVALUE:"))
            {
                var trackedSymbolsMessage = message.Substring("TRACKEDSYMBOLSVALUE:".Length);
                // An empty payload is skipped because the spread below would then produce invalid
                // JavaScript.
                if (!string.IsNullOrEmpty(trackedSymbolsMessage))
                {
                    // Doubled braces emit literal braces. Incoming keys overwrite existing ones in
                    // window.trackedSymbols and other keys are kept; Balance changes only when
                    // USER_BALANCE is truthy, so a value of 0 leaves the old balance.
                    var script = $"window.trackedSymbols = {{...window.trackedSymbols || {{}}, ...{trackedSymbolsMessage}}};" +
                                          $"window.userData.Balance = window.trackedSymbols.USER_BALANCE || window.userData.Balance;" +
                                          $"console.log('tick');";
                    // Runs the script on the UI thread and awaits it; with no web view nothing
                    // runs.
                    await System.Windows.Application.Current.Dispatcher.Invoke(async () => await (WebViewHandler._webView?.ExecuteScriptAsync(script) ?? Task.CompletedTask));
                }
            }
        }
    }
}
