/*
 * A widget window that gives the base its gauge widget, title and resource, then hands over its
 * browser.
 */
using MT4ExpertAdvisor.Code.Model;

namespace MT4ExpertAdvisor
{
    public partial class LinearGaugeWindow : WidgetWindow
    {
        public LinearGaugeWindow() : base(Widget.LinearGauge, "Jalrotra Linear Gauge", MT4ExpertAdvisor.Resources._Resource.LinearGauge)
        {
            InitializeComponent();
            // The browser is null until InitializeComponent has loaded the XAML.
            Attach(browser);
        }
    }
}
