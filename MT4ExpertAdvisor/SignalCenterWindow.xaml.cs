/*
 * The signal centre widget window; the base receives the widget, title and resource, and the
 * browser is attached after the XAML loads.
 */
using MT4ExpertAdvisor.Code.Model;

namespace MT4ExpertAdvisor
{
    public partial class SignalCenterWindow : WidgetWindow
    {
        public SignalCenterWindow() : base(Widget.SignalCenter, "Signal Centre Trade Ideas", MT4ExpertAdvisor.Resources._Resource.SignalCentre)
        {
            InitializeComponent();
            // The browser field is set only by InitializeComponent.
            Attach(browser);
        }
    }
}
