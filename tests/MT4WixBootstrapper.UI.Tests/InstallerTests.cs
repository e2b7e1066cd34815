using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using MT4ExpertAdvisor.Code.Model;
using MT4WixBootstrapper.UI.Views.Pages.Cancel;
using MT4WixBootstrapper.UI.Views.Pages.CancelFinish;
using MT4WixBootstrapper.UI.Views.Pages.Configuration;
using MT4WixBootstrapper.UI.Views.Pages.Finish;
using MT4WixBootstrapper.UI.Views.Pages.Progress;
using MT4WixBootstrapper.UI.Views.Pages.Welcome;
using Newtonsoft.Json;
using Xunit;

namespace MT4WixBootstrapper.UI.Tests
{
	public class InstallerTests
	{
		private const string DomainsKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains";
		private static readonly string Logo = Path.Combine(Path.GetDirectoryName(typeof(WixBootstrapper).Assembly.Location), "logo.png");

		/// <summary>
		/// For example, CalendarPage gives CalendarPage_WidgetSettings.json in the temp folder.
		/// </summary>
		private static string SettingsFile(Widget widget) => Path.Combine(Path.GetTempPath(), $"{widget}_WidgetSettings.json");

		/// <summary>
		/// For example, the folder Experts and the name "Broker Calendar" give
		/// &lt;Target&gt;\Experts\Broker Calendar.ex4.
		/// </summary>
		private static string Installed(Installer installer, string folder, string name) => Path.Combine(installer.Target, folder, name + ".ex4");

		[Fact]
		public void QuietInstallRenamesTheExpertsAndWritesTheLogo()
		{
			using var installer = new Installer();
			File.WriteAllBytes(Logo, new byte[] { 1, 2, 3 });
			// A legacy file already in the terminal, which the install is expected to remove.
			File.WriteAllText(Path.Combine(installer.Target, "Experts", "Jalrotra Technical Analysis.ex5"), "legacy");
			// Clears settings left by other tests so the final check means the quiet install wrote
			// none.
			Enum.GetValues(typeof(Widget)).Cast<Widget>().ToList().ForEach(w => File.Delete(SettingsFile(w)));
			installer.Variables["APIKEY"] = "KEY";
			// Each package file's text is its folder name, so the check below proves the right
			// content landed under the mapped name.
			installer.Variables["NameMap"] = "{\"Jalrotra Calendar\":\"Broker Calendar\"}";
			// The logo sits beside the BA assembly and is shared by all tests, so it is deleted
			// even if the install fails.
			try
			{
				Assert.Equal(0, installer.Quiet(LaunchAction.Install));
			}
			finally
			{
				File.Delete(Logo);
			}

			foreach (var folder in new[] { "Experts", @"Files\MT4EA\JalrotraEA" })
			{
				Assert.Equal(folder, File.ReadAllText(Installed(installer, folder, "Broker Calendar")));
				Assert.False(File.Exists(Installed(installer, folder, "Jalrotra Calendar")));
			}
			// The logo is copied to icons under the APIKEY variable's value.
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(installer.Target, @"Files\MT4EA\icons\KEY.png")));
			Assert.False(File.Exists(Path.Combine(installer.Target, "Experts", "Jalrotra Technical Analysis.ex5")));
			var key = Registry.CurrentUser.OpenSubKey(Installer.Key);
			Assert.Equal(installer.Variables["NameMap"], key.GetValue("NameMap"));
			Assert.Equal(installer.Target, key.GetValue("InstallDir"));
			// With no UI the widgets' window settings are left alone.
			Assert.DoesNotContain(WixBootstrapper.Widgets, w => File.Exists(SettingsFile(w)));
		}

		[Fact]
		public async Task InstallWithTheWizardAppliesItsOptionsAndFinishes()
		{
			using var installer = new Installer();
			// Created empty so that the three domains counted below come from the install.
			Registry.CurrentUser.CreateSubKey(DomainsKey).Close();
			var wizard = installer.Visible(LaunchAction.Install);
			wizard.IsEaDefaultWindow = wizard.AllowDllImports = wizard.AddToTrusted = wizard.InstallPrerequisites = true;
			Installer.Press(wizard.CurrentPage.NextPageCommand);
			var progress = Assert.IsType<ProgressViewModel>(wizard.CurrentPage);
			// The engine runs nothing the BA queued until Serve, so detect, plan and apply start
			// only after Next was pressed.
			var engine = installer.Serve();
			Installer.WaitFor(() => wizard.CurrentPage is FinishViewModel);

			Assert.Equal(1, wizard.Bootstrapper.Engine.NumericVariables["InstallPrerequisites"]);
			Assert.Equal(100, progress.Progress);
			Assert.Equal("Installing MT4ExpertAdvisor", progress.Description);
			// The widgets the BA handles are every enum value except Root and None.
			Assert.Equal(Enum.GetValues(typeof(Widget)).Cast<Widget>().Except(new[] { Widget.Root, Widget.None }), WixBootstrapper.Widgets);
			Assert.All(WixBootstrapper.Widgets, w => Assert.True(JsonConvert.DeserializeObject<Settings>(File.ReadAllText(SettingsFile(w))).IsSeparateWindow));
			// With no experts.ini present, the install writes a whole file: 4388 bytes, nonzero
			// only at these offsets. The ini test below shows that offset 20 is the byte the DLL
			// import option sets.
			var ini = File.ReadAllBytes(Path.Combine(installer.Target, @"..\config\experts.ini"));
			Assert.Equal(4388, ini.Length);
			Assert.Equal(new[] { 0, 1, 4, 8, 12, 20, 24, 28 }, Enumerable.Range(0, ini.Length).Where(i => ini[i] != 0));
			Assert.False(wizard.DllImportsFailed);
			var domains = Registry.CurrentUser.OpenSubKey(DomainsKey);
			Assert.Equal(3, domains.GetSubKeyNames().Length);
			// Each domain key holds a single subkey whose https value is 2.
			Assert.All(domains.GetSubKeyNames(), d => Assert.Equal(2, domains.OpenSubKey(d).OpenSubKey(domains.OpenSubKey(d).GetSubKeyNames().Single()).GetValue("https")));
			Registry.CurrentUser.DeleteSubKeyTree(DomainsKey);

			// Next on the Finish page quits the BA, which lets Serve return 0.
			Installer.Press(wizard.CurrentPage.NextPageCommand);
			Assert.Equal(0, await engine);
		}

		[Fact]
		public async Task UninstallRestoresTheStoredNamesAndRemovesThePackage()
		{
			using var installer = new Installer();
			File.WriteAllBytes(Logo, new byte[] { 1 });
			installer.Variables["APIKEY"] = "KEY";
			installer.Variables["NameMap"] = "{\"Jalrotra Calendar\":\"Broker Calendar\"}";
			try
			{
				installer.Quiet(LaunchAction.Install);
			}
			finally
			{
				File.Delete(Logo);
			}
			// The legacy entry is dropped; followed first, it would take the calendar's file.
			Registry.SetValue(@"HKEY_CURRENT_USER\" + Installer.Key, "NameMap", "{\"Jalrotra Technical Analysis\":\"Broker Calendar\",\"Jalrotra Calendar\":\"Broker Calendar\"}");
			// Without the variable, the uninstall has only the name map stored in the registry.
			installer.Variables.Remove("NameMap");
			WixBootstrapper.Widgets.ToList().ForEach(w => File.Delete(SettingsFile(w)));

			var wizard = installer.Visible(LaunchAction.Uninstall);
			// Started for uninstall, the first page's button reads Uninstall.
			Assert.Equal("Uninstall", wizard.CurrentPage.NextButtonText);
			Installer.Press(wizard.CurrentPage.NextPageCommand);
			var engine = installer.Serve();
			Installer.WaitFor(() => wizard.CurrentPage is FinishViewModel);
			Installer.Press(wizard.CurrentPage.NextPageCommand);

			Assert.Equal(0, await engine);
			// The engine deletes package file names such as "Jalrotra Calendar.ex4". "Broker
			// Calendar.ex4" is gone only if the BA renamed it back first, so an empty target
			// proves the stored name was restored.
			Assert.Empty(Directory.GetFiles(installer.Target, "*", SearchOption.AllDirectories));
			Assert.False(Directory.Exists(Path.Combine(installer.Target, @"Files\MT4EA\icons")));
			Assert.DoesNotContain(WixBootstrapper.Widgets, w => File.Exists(SettingsFile(w)));
		}

		[Fact]
		public async Task DllImportsSetOneByteOfAnExistingIniOrAreReportedAsFailed()
		{
			// A full wizard install with only AllowDllImports chosen.
			async Task<WizardViewModel> Install(Installer installer)
			{
				var wizard = installer.Visible(LaunchAction.Install);
				wizard.AllowDllImports = true;
				Installer.Press(wizard.CurrentPage.NextPageCommand);
				var engine = installer.Serve();
				Installer.WaitFor(() => wizard.CurrentPage is FinishViewModel);
				Installer.Press(wizard.CurrentPage.NextPageCommand);
				await engine;
				return wizard;
			}

			using (var installer = new Installer())
			{
				var ini = Path.Combine(installer.Target, @"..\config\experts.ini");
				// An existing 30-byte ini of sevens; only byte 20 may change, to 1.
				File.WriteAllBytes(ini, Enumerable.Repeat((byte)7, 30).ToArray());
				Assert.False((await Install(installer)).DllImportsFailed);
				Assert.Equal(Enumerable.Range(0, 30).Select(i => i == 20 ? (byte)1 : (byte)7), File.ReadAllBytes(ini));
			}
			using (var installer = new Installer())
			{
				// Without the config folder no ini can be written, and the wizard must report the
				// failure.
				Directory.Delete(Path.Combine(installer.Target, @"..\config"));
				Assert.True((await Install(installer)).DllImportsFailed);
			}
		}

		[Fact]
		public async Task CancellingAnInstallStopsTheEngineAndEndsOnCancelFinish()
		{
			using var installer = new Installer();
			var wizard = installer.Visible(LaunchAction.Install);
			Installer.Press(wizard.CurrentPage.NextPageCommand);
			// Cancel before the engine serves anything; Next on the Cancel page confirms it and
			// returns to the progress page.
			Installer.Press(wizard.CurrentPage.CancelCommand);
			Assert.IsType<CancelViewModel>(wizard.CurrentPage);
			Installer.Press(wizard.CurrentPage.NextPageCommand);
			Assert.IsType<ProgressViewModel>(wizard.CurrentPage);

			var engine = installer.Serve();
			Installer.WaitFor(() => wizard.CurrentPage is CancelFinishViewModel);
			Assert.IsNotType<FinishViewModel>(wizard.CurrentPage);
			Installer.Press(wizard.CurrentPage.NextPageCommand);

			// The BA quits with the engine's user-exit status that BurnEngine returns on a cancel.
			Assert.Equal(unchecked((int)0x80070642), await engine);
			Assert.Empty(Directory.GetFiles(installer.Target, "*", SearchOption.AllDirectories));
		}

		[Fact]
		public async Task PagesLeadBackToTheFirstPageOrOnToCancelFinish()
		{
			using var installer = new Installer();
			var wizard = installer.Visible(LaunchAction.Install);
			// Served from the start here, so the engine answers whatever the wizard sends while
			// the pages change.
			var engine = installer.Serve();
			var welcome = wizard.CurrentPage;
			Assert.Equal("Install", welcome.NextButtonText);
			Installer.Press(((WelcomeViewModel)welcome).OptionsCommand);
			Assert.IsType<ConfigurationViewModel>(wizard.CurrentPage);
			// Next stays disabled on the configuration page reached from Options.
			Assert.False(wizard.CurrentPage.NextPageCommand.CanExecute(null));
			Installer.Press(wizard.CurrentPage.PreviousPageCommand);
			Assert.Same(welcome, wizard.CurrentPage);

			Installer.Press(wizard.CurrentPage.CancelCommand);
			// Previous on the Cancel page withdraws the cancel and goes back to the page it came
			// from.
			Installer.Press(wizard.CurrentPage.PreviousPageCommand);
			Assert.Same(welcome, wizard.CurrentPage);
			Installer.Press(wizard.CurrentPage.CancelCommand);
			// Confirming a cancel before any install goes straight to CancelFinish.
			Installer.Press(wizard.CurrentPage.NextPageCommand);
			Assert.IsType<CancelFinishViewModel>(wizard.CurrentPage);
			Installer.Press(wizard.CurrentPage.NextPageCommand);

			// Nothing was applied, so the BA quits with 0 and the target holds no files.
			Assert.Equal(0, await engine);
			Assert.Empty(Directory.GetFiles(installer.Target, "*", SearchOption.AllDirectories));
		}
	}
}
