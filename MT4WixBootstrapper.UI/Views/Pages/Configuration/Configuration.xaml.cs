/*
 * Code-behind for the configuration page. It creates the page's view model and copies each
 * checkbox's state into the shared WizardViewModel. The progress page later reads those flags to
 * decide the post-install steps. A null (indeterminate) check state counts as false.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MT4WixBootstrapper.UI.Views.Pages.Configuration
{
	public partial class Configuration : UserControl
	{
		private readonly WizardViewModel _wizardViewModel;

		public Configuration(WizardViewModel wizardViewModel)
		{
			_wizardViewModel = wizardViewModel;
			DataContext = new ConfigurationViewModel(wizardViewModel);
			InitializeComponent();
		}

		private void InstallPrerequisites_Checked(object sender, RoutedEventArgs e)
		{
			_wizardViewModel.InstallPrerequisites = (sender as CheckBox).IsChecked.GetValueOrDefault();
		}

		private void AllowDllImports_Checked(object sender, RoutedEventArgs e)
		{
			_wizardViewModel.AllowDllImports = (sender as CheckBox).IsChecked.GetValueOrDefault();
		}

		private void AddToTrusted_Checked(object sender, RoutedEventArgs e)
		{
			_wizardViewModel.AddToTrusted = (sender as CheckBox).IsChecked.GetValueOrDefault();
		}

		private void IsEaDefaultWindow_Checked(object sender, RoutedEventArgs e)
		{
		    _wizardViewModel.IsEaDefaultWindow = (sender as CheckBox).IsChecked.GetValueOrDefault();
		}

	    /// <summary>
	    /// The checkbox handlers only push changes from the view to the model. This pulls the
	    /// wizard's current IsEaDefaultWindow value into its checkbox once, so the box starts out
	    /// showing that value.
	    /// </summary>
	    private void Configuration_Initialized(object sender, EventArgs e)
	    {
	        CheckboxIsEaDefaultWindow.IsChecked = _wizardViewModel.IsEaDefaultWindow;
	    }
	}
}
