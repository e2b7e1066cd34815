using MT4WixBootstrapper.UI.Resources;
using MT4WixBootstrapper.UI.Views.Pages.CancelFinish;

namespace MT4WixBootstrapper.UI.Views.Pages.Finish
{
	/// <summary>
	/// The page after apply. Finish quits like CancelFinish; the view shows the outcome and, when
	/// DLL imports could not be allowed, how to allow them.
	/// </summary>
	public class FinishViewModel : CancelFinishViewModel
	{
		public FinishViewModel(WizardViewModel wizardViewModel) : base(wizardViewModel)
		{
		}

		public string Message => WizardViewModel.Status == 0 ? _Resource.SetupComplete : string.Format(_Resource.SetupFailed, WizardViewModel.Status);
	}
}
