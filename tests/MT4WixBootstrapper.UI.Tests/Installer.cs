using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Burn;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using MT4WixBootstrapper.UI;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MT4WixBootstrapper.UI.Tests
{
	/// <summary>
	/// An MT4 data folder and a package of expert files, installed through the real BA, made by
	/// BootstrapperApplicationFactory, and the Burn stand-in.
	/// </summary>
	public sealed class Installer : IDisposable
	{
		public const string Key = @"Software\JalrotraExpertAdvisor\MT4";
		private readonly string _root = Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid());
		private BurnEngine _engine;
		private IBootstrapperApplication _bootstrapper;

		public Installer()
		{
			foreach (var folder in new[] { "Experts", @"Files\MT4EA\JalrotraEA" })
			{
				Directory.CreateDirectory(Path.Combine(Package, folder));
				File.WriteAllText(Path.Combine(Package, folder, "Jalrotra Calendar.ex4"), folder);
			}
			Directory.CreateDirectory(Path.Combine(Target, "Experts"));
			Directory.CreateDirectory(Path.Combine(Target, @"..\config"));
			Registry.CurrentUser.DeleteSubKeyTree(Key, false);
		}

		public string Package => Path.Combine(_root, "package");

		/// <summary>
		/// The terminal's MQL4 folder; its config folder is beside it.
		/// </summary>
		public string Target => Path.Combine(_root, "data", "MQL4");

		public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();

		public int Quiet(LaunchAction action)
		{
			Create(action, Display.None);
			return Ended(_engine.Run(_bootstrapper));
		}

		/// <summary>
		/// Does what Run does with the UI shown, but for the window, which needs WPF: the test
		/// presses the buttons. The engine serves nothing until Serve.
		/// </summary>
		public WizardViewModel Visible(LaunchAction action)
		{
			Create(action, Display.Full);
			WizardViewModel wizardViewModel = null;
			using var ready = new ManualResetEventSlim();
			new Thread(() =>
			{
				wizardViewModel = ((WixBootstrapper)_bootstrapper).Initialize();
				ready.Set();
				Dispatcher.Run();
			}).Start();
			ready.Wait();
			return wizardViewModel;
		}

		public Task<int> Serve() => Task.Run(() => Ended(_engine.Serve(_bootstrapper)));

		/// <summary>
		/// Waits for the BA's dispatcher thread to end before a next BA starts its own: Mono's
		/// Dispatcher.Run pushes one frame shared by all threads, and throws while another runs it.
		/// </summary>
		private static int Ended(int exitCode)
		{
			Assert.True(WixBootstrapper.BootstrapperDispatcher.Thread.Join(TimeSpan.FromSeconds(20)), "the dispatcher did not end");
			return exitCode;
		}

		public static void Press(ICommand command)
		{
			Assert.True(command.CanExecute(null));
			command.Execute(null);
		}

		public static void WaitFor(Func<bool> condition)
		{
			var clock = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "timed out");
				Thread.Sleep(20);
			}
		}

		private void Create(LaunchAction action, Display display)
		{
			Variables["InstallFolder"] = Target;
			_engine = new BurnEngine(Package, Variables);
			var command = BurnEngine.Command(action, display);
			_bootstrapper = new BootstrapperApplicationFactory().Create(_engine, ref command);
		}

		public void Dispose() => Directory.Delete(_root, true);
	}
}
