/*
 * A widget window that passes its widget kind, title and resource to WidgetWindow, then hands over
 * its browser.
 */
using MT4ExpertAdvisor.Code.Model;

namespace MT4ExpertAdvisor
{
    public partial class DowJonesNewsWindow : WidgetWindow
    {
        public DowJonesNewsWindow() : base(Widget.DowJonesNews, "Jalrotra Dow Jones News", MT4ExpertAdvisor.Resources._Resource.DowJonesNews)
        {
            InitializeComponent();
            // Attach must follow InitializeComponent, which assigns the browser field.
            Attach(browser);
        }
    }
}
