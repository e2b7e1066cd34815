/*
 * Names widgets as an enum with implicit values counting from zero.
 */
namespace MT4ExpertAdvisor.Code.Model
{
    public enum Widget
    {
        Root,
        LinearGauge,
        MarketAlerts,
        ResearchTerminal,
        DowJonesNews,
        CalendarPage,
        SignalCenter,
        EventsPage,
        /// <summary>
        /// None equals 8, not 0, so default(Widget) is Root.
        /// </summary>
        None,
        AnalysisIQ,
        AssetIQ,
        JalrotraResearchTerminal,
        AssetsOverview
    }
}
