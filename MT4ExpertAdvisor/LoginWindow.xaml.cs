/*
 * Asks for an API key, checks that it parses as a GUID and that the broker grants access, then
 * stores the key, runs the version check, loads symbols and hands over to WindowFactory.
 */
using MT4ExpertAdvisor.Code;
using MT4ExpertAdvisor.Code.Model;
using MT4ExpertAdvisor.Resources;
using System;
using System.Windows;

namespace MT4ExpertAdvisor
{
    public partial class LoginWindow : Window
    {
        public LoginWindow() : base()
        {
            InitializeComponent();
			DynamicLogoWindow.SetIcon(this);
            textBoxLogin.Focus();
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            Guid id;
            // Text that is not a GUID stops here with a format message.
            if (Guid.TryParse(textBoxLogin.Text, out id))
            {
                // The check receives the raw text as typed. When the result is not Success,
                // nothing happens and no message is shown.
                if (Broker.CheckAccess(textBoxLogin.Text) == CheckAccessResult.Success)
                {
                    // The stored key is the GUID's default form, lowercase with hyphens, so braces
                    // or capitals in the typed text are not kept.
                    Broker.ApiKey = id.ToString();
                    AppVersion.Check();
                    Symbol.Load();
                    this.Close();
                    WindowFactory.Show();
                }
            } else
            {
                MessageBox.Show(_Resource.APIKeyIncorrectFormat);
            }
        }
    }
}
