/*
 * Checks Config.GetExpertAdvisorName in two cases. With no stored map, each widget must get its
 * default name. With a JSON name map stored under the current user's registry key, each widget
 * must get its mapped name, and a widget whose default is missing from the map must throw
 * KeyNotFoundException while the others still resolve. The constructor and Dispose both delete the
 * registry tree and clear the static Config.NameMap, so no test sees a map left by another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using MT4ExpertAdvisor.Code.Model;
using Newtonsoft.Json;
using Xunit;

namespace MT4ExpertAdvisor.Tests
{
    public class ConfigTests : IDisposable
    {
        private const string Key = @"HKEY_CURRENT_USER\Software\JalrotraExpertAdvisor\MT4";

        /// <summary>
        /// Expected names when no map is stored. The two research terminal entries differ only by a
        /// trailing space, so all values are distinct. The tests depend on that when they turn the
        /// values into dictionary keys, because ToDictionary throws on a duplicate key.
        /// </summary>
        private static readonly Dictionary<Widget, string> Defaults = new Dictionary<Widget, string>
        {
            [Widget.CalendarPage] = "Jalrotra Calendar",
            [Widget.DowJonesNews] = "Jalrotra Dow Jones News",
            [Widget.LinearGauge] = "Jalrotra Linear Gauge",
            [Widget.MarketAlerts] = "Jalrotra Market Alerts",
            [Widget.ResearchTerminal] = "Jalrotra Research Terminal",
            [Widget.SignalCenter] = "Signal Centre Trade Ideas",
            [Widget.EventsPage] = "Jalrotra Events",
            [Widget.None] = "Jalrotra Trading Widgets",
            [Widget.AnalysisIQ] = "Jalrotra AnalysisIQ",
            [Widget.AssetIQ] = "Jalrotra AssetIQ",
            [Widget.JalrotraResearchTerminal] = "Jalrotra Research Terminal ",
            [Widget.AssetsOverview] = "Jalrotra Assets Overview"
        };

        public ConfigTests()
        {
            // Passing false lets the delete succeed quietly when the tree is absent.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\JalrotraExpertAdvisor", false);
            Config.NameMap = null;
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\JalrotraExpertAdvisor", false);
            Config.NameMap = null;
        }

        [Fact]
        public void EveryWidgetHasItsDefaultExpertName()
        {
            Assert.All(Defaults, d => Assert.Equal(d.Value, Config.GetExpertAdvisorName(d.Key)));
            // Root has no expert name.
            Assert.Null(Config.GetExpertAdvisorName(Widget.Root));
        }

        [Fact]
        public void AStoredNameMapNamesEveryWidget()
        {
            // Each name maps to "Broker" plus its trimmed form. For example, both research
            // terminal keys map to "Broker Jalrotra Research Terminal", which is why the
            // expectation below trims too.
            Registry.SetValue(Key, "NameMap", JsonConvert.SerializeObject(Defaults.Values.ToDictionary(n => n, n => "Broker " + n.Trim())));

            Assert.All(Defaults, d => Assert.Equal("Broker " + d.Value.Trim(), Config.GetExpertAdvisorName(d.Key)));
        }

        [Fact]
        public void AStoredNameMapThatLacksAKeyFails()
        {
            // Maps every default name to itself except "Jalrotra Events".
            Registry.SetValue(Key, "NameMap", JsonConvert.SerializeObject(Defaults.Values.Where(n => n != "Jalrotra Events").ToDictionary(n => n)));

            Assert.Throws<KeyNotFoundException>(() => Config.GetExpertAdvisorName(Widget.EventsPage));
            // A missing entry does not stop other widgets' lookups.
            Assert.Equal("Jalrotra Calendar", Config.GetExpertAdvisorName(Widget.CalendarPage));
        }
    }
}
