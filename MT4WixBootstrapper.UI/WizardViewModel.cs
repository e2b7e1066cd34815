using System;
using System.ComponentModel;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using MT4WixBootstrapper.UI.Views.Pages;
using MT4WixBootstrapper.UI.Views.Pages.Cancel;
using MT4WixBootstrapper.UI.Views.Pages.CancelFinish;
using MT4WixBootstrapper.UI.Views.Pages.Configuration;
using MT4WixBootstrapper.UI.Views.Pages.Finish;
using MT4WixBootstrapper.UI.Views.Pages.Progress;
using MT4WixBootstrapper.UI.Views.Pages.Welcome;

namespace MT4WixBootstrapper.UI
{
	/// <summary>
	/// The installer's options, state and steps, shared by the pages. The pages are created once,
	/// here, so the progress page handles the engine's events whether or not a window is shown.
	/// </summary>
	public class WizardViewModel : INotifyPropertyChanged
	{
		private const string RegistryKey = @"HKEY_CURRENT_USER\Software\JalrotraExpertAdvisor\MT4";
		private readonly PageViewModel _welcome, _configuration, _progress, _cancel, _cancelFinish, _finish;
		private PageViewModel _currentPage, _pageBeforeCancel;

		public WizardViewModel(WixBootstrapper bootstrapper)
		{
			Bootstrapper = bootstrapper;
			_currentPage = _welcome = new WelcomeViewModel(this);
			_configuration = new ConfigurationViewModel(this);
			_progress = new ProgressViewModel(this);
			_cancel = new CancelViewModel(this);
			_cancelFinish = new CancelFinishViewModel(this);
			_finish = new FinishViewModel(this);

			// With no UI there is nobody to press Install, so it starts as soon as detection ends.
			bootstrapper.DetectComplete += (s, e) => { if (!IsVisible) Install(); };
			bootstrapper.PlanComplete += (s, e) =>
			{
				if (e.Status >= 0)
					bootstrapper.Engine.Apply(IntPtr.Zero);
				else
					Complete(e.Status);
			};
			bootstrapper.ApplyComplete += (s, e) => Complete(e.Status);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public WixBootstrapper Bootstrapper { get; }

		/// <summary>
		/// The engine's result when apply completed; 0 is success.
		/// </summary>
		public int Status { get; set; }

		public bool InstallPrerequisites { get; set; }

		public bool AllowDllImports { get; set; }

		public bool AddToTrusted { get; set; }

		public bool IsEaDefaultWindow { get; set; }

		public bool DllImportsFailed { get; set; }

		public bool ShouldCancel { get; set; }

		public LaunchAction LaunchAction => Bootstrapper.Command.Action;

		public bool IsVisible => Bootstrapper.Command.Display == Display.Full;

		/// <summary>
		/// The MT4 data folder the package installs into: the bundle's InstallFolder, else the one
		/// that the last successful install stored.
		/// </summary>
		public string TargetPath
		{
			get
			{
				var variables = Bootstrapper.Engine.StringVariables;
				var folder = variables.Contains("InstallFolder") ? variables["InstallFolder"] : null;
				return string.IsNullOrEmpty(folder) ? Registry.GetValue(RegistryKey, "InstallDir", null) as string : folder;
			}
		}

		public PageViewModel CurrentPage
		{
			get { return _currentPage; }
			set
			{
				_currentPage = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentPage)));
			}
		}

		public void Install()
		{
			Bootstrapper.Engine.NumericVariables["InstallPrerequisites"] = InstallPrerequisites ? 1 : 0;
			CurrentPage = _progress;
			Bootstrapper.Engine.Plan(LaunchAction);
		}

		public void ShowOptions() => CurrentPage = _configuration;

		public void Cancel()
		{
			_pageBeforeCancel = CurrentPage;
			CurrentPage = _cancel;
		}

		/// <summary>
		/// Next installs from the first page. On the cancel page it is Yes: a running install stops
		/// at the engine's next callback and ends on CancelFinish when apply completes.
		/// </summary>
		public void NextPage()
		{
			if (CurrentPage != _cancel)
			{
				Install();
				return;
			}

			ShouldCancel = true;
			CurrentPage = _pageBeforeCancel == _progress ? _progress : _cancelFinish;
		}

		public void PreviousPage() => CurrentPage = CurrentPage == _cancel ? _pageBeforeCancel : _welcome;

		private void Complete(int status)
		{
			Status = status;
			var targetPath = TargetPath;
			if (status == 0 && LaunchAction == LaunchAction.Install && !string.IsNullOrEmpty(targetPath))
				Registry.SetValue(RegistryKey, "InstallDir", targetPath);

			// Queued at the same priority as, and so after, the options that the progress page
			// applies when the package completes.
			WixBootstrapper.BootstrapperDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
			{
				if (IsVisible)
					CurrentPage = ShouldCancel ? _cancelFinish : _finish;
				else
					Bootstrapper.Engine.Quit(Status);
			}));
		}
	}
}
