/*
 * Defines the page that asks the user to confirm cancelling. Next shows Yes, the cancel button
 * shows No, back and next are enabled, and cancel is disabled.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;


namespace MT4WixBootstrapper.UI.Views.Pages.Cancel
{
	public class CancelViewModel : PageViewModel
	{
		public CancelViewModel(WizardViewModel wizardViewModel) : base(wizardViewModel)
		{
			CanCancel = false;
			CanGoToPreviousPage = true;
			CanGoToNextPage = true;
			CancelButtonText = Resources._Resource.No;
			NextButtonText = Resources._Resource.Yes;
		}
	}
}
