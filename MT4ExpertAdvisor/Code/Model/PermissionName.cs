/*
 * Permission codes with explicit, non-contiguous values, carried in MetatraderAccessModel.Widgets;
 * CanViewAssetsOverview (141) is declared after 142, which does not affect its value.
 */
namespace MT4ExpertAdvisor.Code.Model
{
    public enum PermissionName
    {
        CanViewMarketAlertsWidget = 3,
        CanViewResearchTerminalWidget = 18,
        CanViewLinearSecond = 54,
        CanViewMeldadexCalendarPage = 104,
        CanViewMeldadexDowJonesNewsWidget = 106,
        CanViewSignalCentreWidget = 121,
        CanViewJalrotraCalendar = 136,
        CanViewAssetIQ = 137,
        CanViewAnalysisIQ = 139,
        CanViewJalrotraResearchTerminal = 142,
        CanViewAssetsOverview = 141
    }
}
