using System.Windows;
using MT4WixBootstrapper.UI.Views.Pages.Configuration;

namespace MT4WixBootstrapper.UI.Views
{
	/// <summary>
	/// The wizard: the current page above the Back, Next and Cancel buttons. A page is shown
	/// through its template, but for the options page, which makes its own view model.
	/// </summary>
	public partial class WizardWindow : Window
	{
		private readonly WizardViewModel _wizardViewModel;

		public WizardWindow(WizardViewModel wizardViewModel)
		{
			_wizardViewModel = wizardViewModel;
			DataContext = wizardViewModel;
			InitializeComponent();
			wizardViewModel.PropertyChanged += (s, e) => ShowPage();
			Closed += (s, e) => wizardViewModel.Bootstrapper.Engine.Quit(wizardViewModel.Status);
			ShowPage();
		}

		private void ShowPage()
		{
			var page = _wizardViewModel.CurrentPage;
			Page.Content = page is ConfigurationViewModel ? new Configuration(_wizardViewModel) : (object)page;
		}
	}
}
