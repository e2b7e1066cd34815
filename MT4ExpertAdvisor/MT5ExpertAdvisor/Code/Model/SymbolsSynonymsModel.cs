/*
 * A plain model with settable properties: a string-keyed map of string arrays plus a string array.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.Win32;
using MT4ExpertAdvisor;

namespace MT5ExpertAdvisor.Code.Model
{
    public class SymbolsSynonymsModel
    {
        public Dictionary<string, string[]> Synonyms { get; set; }

        public string[] SignalCentreSymbols { get; set; }
    }
}
