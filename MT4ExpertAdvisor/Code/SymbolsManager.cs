/*
 * Uploads the terminal's symbol lists to the server and returns its reply, which widget URLs carry
 * as symbolsId. The first call after the terminal's symbols arrive removes symbols whose trade
 * mode is Disabled from both lists. Any error shows its message and shuts the application down.
 */
using MT4ExpertAdvisor.Code.Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;

namespace MT4ExpertAdvisor.Code
{
    public static class SymbolsManager
    {
        /// <summary>
        /// Set once filtering has run, so the two App symbol strings are rebuilt only one time per
        /// process.
        /// </summary>
        private static bool SymbolsHandled = false;

        public static string SaveSymbols()
        {
            try
            {
                // Waits up to 100 × 100 ms, about ten seconds, for App.SymbolsLoaded; if it is
                // still false, the unfiltered lists are uploaded and filtering waits for a later
                // call.
                for (int i = 0; i < 100 && !App.SymbolsLoaded; i++)
                {
                    Thread.Sleep(100);
                }

                // Filtering runs once per process, once the terminal's symbols have arrived; later
                // calls upload the strings already filtered.
                if (!SymbolsHandled && App.SymbolsLoaded)
                {
                    SymbolsHandled = true;
                    // Keeps every App.SymbolTradeMode key whose mode is not Disabled, joined with
                    // |||.
                    App.ParamAllSymbols = string.Join("|||", App.SymbolTradeMode.Where(s => s.Value != Model.SymbolTradeMode.Disabled).Select(s => s.Key).ToArray());
                    // Keeps only market watch entries that are known and not Disabled, dropping
                    // empty pieces; example: AAA|||OLD||| with OLD unknown becomes AAA.
                    App.ParamMarketWatchSymbols = string.Join("|||", App.ParamMarketWatchSymbols.Split(new string[] { "|||" }, StringSplitOptions.RemoveEmptyEntries)
                        .Where(s => App.SymbolTradeMode.ContainsKey(s) && App.SymbolTradeMode[s] != Model.SymbolTradeMode.Disabled).ToArray());
                }

                using WebClient wc = new WebClient();
                wc.Encoding = Encoding.UTF8;
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";

                // The JSON body carries both symbol lists and the account, server, trade mode and
                // currency details; the response string is returned unchanged.
                return wc.UploadString(new Uri($"{Config.SaveSymbolsUrl}?apikey={Broker.ApiKey}"), JsonConvert.SerializeObject(new
                {
                    SymbolNames = App.ParamAllSymbols,
                    MarketWatchSymbols = App.ParamMarketWatchSymbols,
                    MetatraderUserName = App.MetatraderUserName,
                    MetatraderUserId = App.MetatraderUserId,
                    MetatraderServer = App.ParamServer,
                    AccountTradeMode = App.AccountTradeMode,
                    Currency = App.ParamCurrency
                }));
            }
            catch (Exception ex)
            {
                // The message box blocks until dismissed; shutdown is then requested and the
                // caller gets an empty string.
                MessageBox.Show(ex.Message);
                Application.Current.Shutdown();
                return string.Empty;
            }
        }
    }
}
