/*
 * The research terminal widget window; the base receives the widget kind, title and resource, and
 * the browser is attached.
 */
using MT4ExpertAdvisor.Code.Model;

namespace MT4ExpertAdvisor
{
    public partial class ResearchPortalWindow : WidgetWindow
    {
        public ResearchPortalWindow() : base(Widget.JalrotraResearchTerminal, "Jalrotra Research Terminal ", MT4ExpertAdvisor.Resources._Resource.JalrotraResearchTerminal)
        {
            InitializeComponent();
            // Calling Attach before InitializeComponent would pass a null browser.
            Attach(browser);
        }
    }
}
