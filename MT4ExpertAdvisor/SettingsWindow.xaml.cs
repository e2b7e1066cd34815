using MT4ExpertAdvisor.Code;
using MT4ExpertAdvisor.Code.Model;
using System.Windows;

namespace MT4ExpertAdvisor
{
    /// <summary>
    /// Switches the current widget between its own window and the inline browser; the choice
    /// applies the next time the widget opens.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            DataContext = SettingsManager.GetSettings();
            InitializeComponent();
            DynamicLogoWindow.SetIcon(this);
        }

        public static void CreateAndOpen()
        {
            new SettingsWindow().Show();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SettingsManager.SaveSettings((Settings)DataContext);
            Close();
        }
    }
}
