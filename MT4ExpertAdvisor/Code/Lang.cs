/*
 * Maps the terminal language name held in App.ParamLang to a culture code. One table serves widget
 * content and a smaller one serves the program's own UI, and both properties are recomputed on
 * every read.
 */
using Microsoft.Win32;
using MT4ExpertAdvisor.Code.Model;
using MT4ExpertAdvisor.Resources;
using System.Windows;

namespace MT4ExpertAdvisor.Code
{
    public static class Lang
    {
        /// <summary>
        /// Returned for english, for every name a table does not list, and for null, since a switch
        /// on a null string takes the default branch.
        /// </summary>
        const string _defaultLang = "en-gb";
        public static string ForWidget => GetWidgetLang(App.ParamLang);

        public static string ForUI => GetUILang(App.ParamLang);

        /// <summary>
        /// Matching is exact and case-sensitive on lowercase names, so "English" or any other
        /// spelling yields en-gb. This table covers more languages than GetUILang; e.g. polish
        /// gives pl-pl here but en-gb for the UI.
        /// </summary>
        private static string GetWidgetLang(string terminalLang)
        {
            switch (terminalLang)
            {
                case "english":
                    return _defaultLang;
                case "chinesesimplified":
                    return "zh-cn";
                // Traditional Chinese maps to zh-hk for widgets, while GetUILang maps the same
                // name to zh-tw.
                case "chinesetraditional":
                    return "zh-hk";
                case "danish":
                    return "da-dk";
                case "dutch":
                    return "nl-nl";
                case "french":
                    return "fr-fr";
                case "german":
                    return "de-de";
                case "italian":
                    return "it-it";
                case "polish":
                    return "pl-pl";
                case "portuguesebrazil":
                    return "pt-br";
                case "portugueseportugal":
                    return "pt-pt";
                case "russian":
                    return "ru-ru";
                case "swedish":
                    return "sv-se";
                case "spanish":
                    return "es-es";
                case "farsi":
                    return "fa-ir";
                case "arabic":
                    return "ar-ae";
                case "turkish":
                    return "tr-tr";
                case "vietnamese":
                    return "vi-vn";
                case "thai":
                    return "th-th";
                case "japanese":
                    return "ja-jp";
                case "indonesian":
                    return "id-id";
                case "croatian":
                    return "hr-hr";
                case "czech":
                    return "cs-cz";
                case "estonian":
                    return "et-ee";
                case "hungarian":
                    return "hu-hu";
                case "romanian":
                    return "ro-ro";
                case "slovenian":
                    return "sl-si";
                case "latvian":
                    return "lv-lv";
                case "lithuanian":
                    return "lt-lt";
                case "malay":
                    return "ms-my";
                case "bulgarian":
                    return "bg-bg";
                // urdu is listed but shares the default branch, so it gets en-gb.
                case "urdu":
                default:
                    return _defaultLang;
            }
        }
        /// <summary>
        /// Only names with their own case get their own code; the long list of names before default
        /// falls back to en-gb, like any unlisted name.
        /// </summary>
        private static string GetUILang(string terminalLang)
        {
            switch (terminalLang)
            {
                case "english":
                    return _defaultLang;
                case "chinesesimplified":
                    return "zh-cn";
                case "chinesetraditional":
                    return "zh-tw";
                case "dutch":
                    return "nl-nl";
                case "french":
                    return "fr-fr";
                case "german":
                    return "de-de";
                case "italian":
                    return "it-it";
                // For the UI this name returns pt-pt, while the widget table returns pt-br for it.
                case "portuguesebrazil":
                    return "pt-pt";
                case "russian":
                    return "ru-ru";
                case "spanish":
                    return "es-es";
                case "arabic":
                    return "ar-ae";
                case "japanese":
                    return "ja-jp";
                case "vietnamese":
                    return "vi-vn";
                case "thai":
                    return "th-th";
                // These names have no UI code of their own here, so they fall to the default with
                // everything else.
                case "persian":
                case "turkish":
                case "portugueseportugal":
                case "czech":
                case "greek":
                case "hindi":
                case "malay":
                case "uzbek":
                case "polish":
                case "hebrew":
                case "korean":
                case "romanian":
                case "indonesian":
                case "urdu":
                case "hungarian":
                case "bulgarian":
                case "mongolian":
                case "ukrainian":
                default:
                    return _defaultLang;
            }
        }
    }
}
