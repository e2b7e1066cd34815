/*
 * Defines the research terminal window: it passes its widget kind, name-map key and resource title
 * to the WidgetWindow base, then attaches its browser.
 */
using MT4ExpertAdvisor.Code.Model;

namespace MT4ExpertAdvisor
{
    public partial class ResearchTerminalWindow : WidgetWindow
    {
        public ResearchTerminalWindow() : base(Widget.ResearchTerminal, "Jalrotra Research Terminal", MT4ExpertAdvisor.Resources._Resource.ResearchTerminal)
        {
            InitializeComponent();
            // Must follow InitializeComponent, since the browser field is only assigned once the
            // XAML has loaded.
            Attach(browser);
        }
    }
}
