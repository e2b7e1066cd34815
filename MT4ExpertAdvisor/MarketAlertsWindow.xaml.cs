/*
 * The market alerts widget window; the base gets the widget, title and resource, then the browser
 * is attached.
 */
using MT4ExpertAdvisor.Code.Model;

namespace MT4ExpertAdvisor
{
    public partial class MarketAlertsWindow : WidgetWindow
    {
        public MarketAlertsWindow() : base(Widget.MarketAlerts, "Jalrotra Market Alerts", MT4ExpertAdvisor.Resources._Resource.MarketAlerts)
        {
            InitializeComponent();
            // Attach runs second because InitializeComponent creates the browser.
            Attach(browser);
        }
    }
}
