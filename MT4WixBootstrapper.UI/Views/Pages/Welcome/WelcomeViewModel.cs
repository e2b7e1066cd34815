using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MT4WixBootstrapper.UI.Common;
using MT4WixBootstrapper.UI.Resources;

namespace MT4WixBootstrapper.UI.Views.Pages.Welcome
{
	public class WelcomeViewModel : PageViewModel
	{
		/// <summary>
		/// The first page: Next installs, or uninstalls when the bundle was started to uninstall;
		/// Options opens the options page.
		/// </summary>
		public WelcomeViewModel(WizardViewModel wizardViewModel) : base(wizardViewModel)
		{
			CanCancel = true;
			CanGoToPreviousPage = false;
			CanGoToNextPage = true;
			NextButtonText = wizardViewModel.LaunchAction == LaunchAction.Uninstall ? _Resource.Uninstall : _Resource.Install;
			OptionsCommand = new SimpleCommand(_ => wizardViewModel.ShowOptions(), _ => true);
		}

		public ICommand OptionsCommand { get; }
	}
}
