/*
 * Keeps a downloaded map from asset id to symbol synonyms and answers lookups against it. Load
 * fetches the map with the broker API key, stores it in _symbols and, for the signal centre and
 * AnalysisIQ widgets, sends the terminal symbols that match the server's signal list as one
 * INITCANDLES message. TryGetAssetId and TryGetSynonyms load lazily while the map is null, so a
 * failed download is retried on the next lookup. Symbol names are matched ignoring case.
 */
using MT4ExpertAdvisor.Code.Model;
using MT5ExpertAdvisor.Code.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace MT4ExpertAdvisor.Code
{
    public static class Symbol
    {
        /// <summary>
        /// Joins the symbols that TryGetSynonyms returns.
        /// </summary>
        private static string _separator = ";";
        /// <summary>
        /// Null until Load gets far enough to assign it; both lookups test it to decide whether to
        /// load.
        /// </summary>
        private static Dictionary<string, string[]> _symbols = null;

        /// <summary>
        /// All errors are swallowed. _symbols is assigned right after parsing, so a later failure,
        /// such as a signal key missing from the synonyms, still leaves the map loaded but sends no
        /// INITCANDLES.
        /// </summary>
        public static void Load()
        {
            try
            {
                using var wc = new WebClient();
                wc.Encoding = Encoding.UTF8;
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                var model = JsonConvert.DeserializeObject<SymbolsSynonymsModel>(wc.DownloadString($"{Config.SynonymsUrl}?apikey={Broker.ApiKey}"));
                _symbols = model.Synonyms;
                // For each signal key, picks the first synonym the terminal knows, compared
                // case-insensitively, and drops keys with none; example: synonyms [abc, ABC.m]
                // with terminal symbol ABC.M yield ABC.m.
                var signalCentreSymbols = model.SignalCentreSymbols.Select(s =>
                {
                    return _symbols[s].FirstOrDefault(a => App.Symbols.Any(c => c.Symbol.ToLowerInvariant() == a.ToLowerInvariant()));
                }).Where(a => a != null).ToArray();

                if (App.ParamWidget == Widget.SignalCenter || App.ParamWidget == Widget.AnalysisIQ)
                {
                    // Symbols are joined with |, e.g. INITCANDLES:ABC.m|DEF.
                    App.CommunicationPipe.Send($"INITCANDLES:{string.Join("|", signalCentreSymbols)}");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the key of the first synonym list, in enumeration order, that contains symbol
        /// ignoring case; false with a null id when nothing matches or the map could not be loaded.
        /// </summary>
        public static bool TryGetAssetId(string symbol, out string id)
        {
            if (_symbols == null)
            {
                Load();
            }

            if (_symbols != null)
            {
                var comparer = new StringEqualityComparer();
                foreach (var item in _symbols)
                {
                    if (item.Value.Contains(symbol, comparer))
                    {
                        id = item.Key;
                        return true;
                    }
                }
            }

            id = null;
            return false;
        }

        /// <summary>
        /// Returns the synonyms for key that the terminal has with a trade mode other than
        /// Disabled, sorted and joined with ;. Example: [b, A, c] with tradable terminal symbols a
        /// and B gives A;b. An existing key with no qualifying synonym still returns true with an
        /// empty string; an absent key gives false and null.
        /// </summary>
        public static bool TryGetSynonyms(string key, out string symbols)
        {
            if (_symbols == null)
            {
                Load();
            }

            if (_symbols != null && _symbols.TryGetValue(key, out var value))
            {
                var s = value.Where(v => App.Symbols.Any(s => s.TradeMode != Model.SymbolTradeMode.Disabled && s.Symbol.ToLowerInvariant() == v.ToLowerInvariant())).OrderBy(s => s).ToArray();
                symbols = string.Join(_separator, s);
                return true;
            }

            symbols = null;
            return false;
        }
    }

    /// <summary>
    /// Equals compares ignoring case under invariant-culture rules; TryGetAssetId passes it to
    /// Enumerable.Contains.
    /// </summary>
    internal class StringEqualityComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return string.Equals(x, y, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            return obj.GetHashCode();
        }
    }
}
