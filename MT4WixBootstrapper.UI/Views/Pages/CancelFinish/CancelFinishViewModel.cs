/*
 * Defines the last page shown after a cancel. Only Finish is enabled, and pressing it calls
 * Engine.Quit with the wizard's Status. That ends the bootstrapper run with that value as the exit
 * code.
 */
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MT4WixBootstrapper.UI.Common;
using MT4WixBootstrapper.UI.Resources;

namespace MT4WixBootstrapper.UI.Views.Pages.CancelFinish
{
	public class CancelFinishViewModel : PageViewModel
	{
		public CancelFinishViewModel(WizardViewModel wizardViewModel) : base(wizardViewModel)
		{
			CanCancel = false;
			CanGoToPreviousPage = false;
			CanGoToNextPage = true;
			NextButtonText = _Resource.Finish;
			// The can-execute delegate always returns true, so Finish stays clickable regardless
			// of wizard state.
			NextPageCommand = new SimpleCommand(_ => Bootstrapper.Engine.Quit(wizardViewModel.Status), _ => true);
		}

		public override ICommand NextPageCommand { get; }
	}
}
