using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MT4ExpertAdvisor.Code.Model;
using MT4WixBootstrapper.UI;
using MT4WixBootstrapper.UI.Views;
using Newtonsoft.Json;

[assembly: BootstrapperApplication(typeof(WixBootstrapper))]

namespace MT4WixBootstrapper.UI
{
	/// <summary>
	/// The installer's own interface, loaded by the Burn engine. It runs on the thread that the
	/// engine's OnStartup starts, until the engine shuts it down.
	/// </summary>
	public class WixBootstrapper : BootstrapperApplication
	{
		public static Dispatcher BootstrapperDispatcher { get; private set; }

		/// <summary>
		/// Key: an expert file's installed name; value: the name to give it. Each name maps to
		/// itself unless the bundle sets the NameMap variable.
		/// </summary>
		public static Dictionary<string, string> NameMap { get; private set; }

		/// <summary>
		/// The widgets that open a window; Root and None open nothing.
		/// </summary>
		public static IEnumerable<Widget> Widgets => Enum.GetValues(typeof(Widget)).Cast<Widget>().Where(w => w != Widget.Root && w != Widget.None);

		/// <summary>
		/// The broker logo, a logo.png payload beside this assembly; null when there is none.
		/// </summary>
		public static byte[] LogoImageSource { get; private set; }

		protected override void Run()
		{
			var wizardViewModel = Initialize();
			if (wizardViewModel.IsVisible)
				ShowWizard(wizardViewModel);
			Engine.Detect();
			Dispatcher.Run();
		}

		/// <summary>
		/// Reads the bundle's name map and logo and creates the wizard, on the thread whose
		/// dispatcher then runs until the engine shuts the BA down.
		/// </summary>
		public WizardViewModel Initialize()
		{
			BootstrapperDispatcher = Dispatcher.CurrentDispatcher;
			var nameMap = Engine.StringVariables.Contains("NameMap") ? Engine.StringVariables["NameMap"] : null;
			NameMap = string.IsNullOrEmpty(nameMap)
				? new[] { "Jalrotra Calendar", "Jalrotra Dow Jones News", "Jalrotra Linear Gauge", "Jalrotra Market Alerts", "Jalrotra Research Terminal", "Signal Centre Trade Ideas", "Jalrotra Trading Widgets", "Jalrotra Events", "Jalrotra AnalysisIQ", "Jalrotra AssetIQ", "Jalrotra Research Terminal ", "Jalrotra Assets Overview" }.ToDictionary(n => n)
				: JsonConvert.DeserializeObject<Dictionary<string, string>>(nameMap);
			var logo = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logo.png");
			LogoImageSource = File.Exists(logo) ? File.ReadAllBytes(logo) : null;
			Shutdown += (s, e) => BootstrapperDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(BootstrapperDispatcher.InvokeShutdown));
			return new WizardViewModel(this);
		}

		/// <summary>
		/// Kept apart from Run so that WPF's window types load only when the UI is shown.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ShowWizard(WizardViewModel wizardViewModel) => new WizardWindow(wizardViewModel).Show();

		/// <summary>
		/// A message box for the view models, which are kept free of WPF's types so that they load
		/// without them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ShowMessage(string message) => System.Windows.MessageBox.Show(message);
	}
}
