/*
 * Holds the configuration page's navigation state: back is enabled, next and cancel are disabled.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;


namespace MT4WixBootstrapper.UI.Views.Pages.Configuration
{
	public class ConfigurationViewModel : PageViewModel
	{

		public ConfigurationViewModel(WizardViewModel wizardViewModel) : base(wizardViewModel)
		{
			CanCancel = false;
			CanGoToPreviousPage = true;
			CanGoToNextPage = false;
		}

	}
}
