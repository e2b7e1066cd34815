using System.ComponentModel;
using System.Windows.Input;
using MT4WixBootstrapper.UI.Common;
using MT4WixBootstrapper.UI.Resources;

namespace MT4WixBootstrapper.UI.Views.Pages
{
	/// <summary>
	/// One page of the wizard: which of its buttons are on, their texts and what they do. Next
	/// and Back go where the wizard says; Cancel asks first.
	/// </summary>
	public class PageViewModel : INotifyPropertyChanged
	{
		public PageViewModel(WizardViewModel wizardViewModel)
		{
			WizardViewModel = wizardViewModel;
			NextPageCommand = new SimpleCommand(_ => wizardViewModel.NextPage(), _ => CanGoToNextPage);
			PreviousPageCommand = new SimpleCommand(_ => wizardViewModel.PreviousPage(), _ => CanGoToPreviousPage);
			CancelCommand = new SimpleCommand(_ => wizardViewModel.Cancel(), _ => CanCancel);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public WizardViewModel WizardViewModel { get; }

		public WixBootstrapper Bootstrapper => WizardViewModel.Bootstrapper;

		public bool CanCancel { get; protected set; }

		public bool CanGoToPreviousPage { get; protected set; }

		public bool CanGoToNextPage { get; protected set; }

		public string CancelButtonText { get; protected set; } = _Resource.Cancel;

		public string NextButtonText { get; protected set; } = _Resource.Next;

		public virtual ICommand NextPageCommand { get; }

		public ICommand PreviousPageCommand { get; }

		public ICommand CancelCommand { get; }

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
