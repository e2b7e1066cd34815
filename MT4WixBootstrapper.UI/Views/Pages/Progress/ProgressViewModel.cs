/*
 * Drives the progress page during an engine run. The constructor subscribes to cache, execute and
 * overall-progress events. Those events feed the Progress percentage and the Description text, and
 * each handler marks its event cancelled once the wizard asks to stop. Around each package, .ex4
 * files are renamed: ExecutePackageBegin restores names from a map stored in the registry, and
 * ExecutePackageComplete stores the map and applies it again. After a package, it may also update
 * widget settings, write a logo, patch an ini file and add ZoneMap registry entries, using the
 * user's wizard choices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using MT4WixBootstrapper.UI.Common;
using Newtonsoft.Json;

namespace MT4WixBootstrapper.UI.Views.Pages.Progress
{
	public class ProgressViewModel : PageViewModel
	{
		private int _progress;
		private string _description;

		public ProgressViewModel(WizardViewModel wizardViewModel) : base(wizardViewModel)
		{
			InitEvents();
			CanCancel = true;
			CanGoToPreviousPage = false;
			CanGoToNextPage = false;
		}

		public int Progress
		{
			get { return _progress; }
			set
			{
				// The change notification is raised only when the value differs, so repeated
				// identical percentages from the engine cause no UI update.
				if (_progress != value)
				{
					_progress = value;
					OnPropertyChanged(nameof(Progress));
				}
			}
		}

		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				if (_description != value)
				{
					_description = value;
					OnPropertyChanged(nameof(Description));
				}
			}
		}
		
		/// <summary>
		/// Called once from the constructor, and the handlers stay attached for this object's
		/// lifetime. Every handler ends by calling HandleCancellation.
		/// </summary>
		private void InitEvents()
		{
			Bootstrapper.CacheAcquireProgress += Bootstrapper_CacheAcquireProgress;
			Bootstrapper.CacheAcquireBegin += Bootstrapper_CacheAcquireBegin;
			Bootstrapper.CacheAcquireComplete += Bootstrapper_CacheAcquireComplete;
			Bootstrapper.ExecutePackageBegin += Bootstrapper_ExecutePackageBegin;
			Bootstrapper.ExecutePackageComplete += Bootstrapper_ExecutePackageComplete;
			Bootstrapper.ExecuteMsiMessage += Bootstrapper_ExecuteMsiMessage;
			Bootstrapper.ExecuteProgress += Bootstrapper_ExecuteProgress;
			Bootstrapper.Progress += Bootstrapper_Progress;
		}

		/// <summary>
		/// Runs after each package. When a target folder is set, it renames files to their mapped
		/// names and writes extra files directly on the event thread. Install-only settings are
		/// queued to the dispatcher.
		/// </summary>
		private void Bootstrapper_ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
		{
			//If we have a target path, then we need to rename the files back to their original names
			if(!String.IsNullOrEmpty(WizardViewModel.TargetPath))
			{
				// Stores the map as JSON so the next ExecutePackageBegin can undo these renames,
				// even in a later run. Registry key names are case-insensitive, so this is the
				// same key that ExecutePackageBegin reads.
				Registry.SetValue(@"HKEY_CURRENT_USER\Software\JalrotraExpertAdvisor\MT4", "NameMap", JsonConvert.SerializeObject(WixBootstrapper.NameMap));
				// Each entry is renamed from key to value in two folders. For example, an entry
				// {"A":"B"} moves Experts\A.ex4 to Experts\B.ex4, and a file that is missing is
				// skipped.
				WixBootstrapper.NameMap.ToList().ForEach(c =>
				{
					var expertPath = Path.Combine(WizardViewModel.TargetPath, "Experts", $"{c.Key}.ex4");
					if (File.Exists(expertPath))
						File.Move(expertPath, Path.Combine(WizardViewModel.TargetPath, "Experts", $"{c.Value}.ex4"));
					var eaPath = Path.Combine(WizardViewModel.TargetPath, @"Files\MT4EA\JalrotraEA", $"{c.Key}.ex4");
					if(File.Exists(eaPath))
						File.Move(eaPath, Path.Combine(WizardViewModel.TargetPath, @"Files\MT4EA\JalrotraEA", $"{c.Value}.ex4"));
				});

				// Skipped on uninstall. The icons folder is deleted in ExecutePackageBegin for that case.
				if (WizardViewModel.LaunchAction != LaunchAction.Uninstall)
				{
				    // Widget settings change only when the UI is shown, because IsEaDefaultWindow
				    // comes from the configuration page.
				    if (WizardViewModel.IsVisible)
				    {
				        Bootstrapper.Engine.Log(LogLevel.Verbose,
				            $"Setting default window to {WizardViewModel.IsEaDefaultWindow}");

				        WixBootstrapper.Widgets.ToList().ForEach(w =>
				        {
				            var settings = Common.MT4ExpertAdvisor.Code.SettingsManager.GetSettings(w);
                                settings.IsSeparateWindow = WizardViewModel.IsEaDefaultWindow;
                            Common.MT4ExpertAdvisor.Code.SettingsManager.SaveSettings(w, settings);
				        });
				    }

				    // The logo is written only when there are image bytes; a null or empty array
				    // skips it.
				    if (WixBootstrapper.LogoImageSource != null && WixBootstrapper.LogoImageSource.Length != 0)
					{
						if(!Directory.Exists(Path.Combine(WizardViewModel.TargetPath, @"Files\MT4EA\icons")))
							Directory.CreateDirectory(Path.Combine(WizardViewModel.TargetPath, @"Files\MT4EA\icons"));

						// The icon file is named after the engine's APIKEY string variable, with a
						// .png extension.
						File.WriteAllBytes(Path.Combine(WizardViewModel.TargetPath, @"Files\MT4EA\icons", $"{Bootstrapper.Engine.StringVariables["APIKEY"]}.png"), WixBootstrapper.LogoImageSource);
					}
				}

				// Any error while deleting this .ex5 file is swallowed, so the rest of the handler
				// still runs.
				try
				{
					if (File.Exists(Path.Combine(WizardViewModel.TargetPath, "Experts", "Jalrotra Technical Analysis.ex5")))
					{
						File.Delete(Path.Combine(WizardViewModel.TargetPath, "Experts", "Jalrotra Technical Analysis.ex5"));
					}
				}
				catch { }
			}

			// Queued at background priority, so this runs on the dispatcher thread after the
			// handler returns. HandleCancellation below has already run by then.
			WixBootstrapper.BootstrapperDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
			{
				// Status 0 is the success result. The ini and registry changes apply only to a
				// successful install, not to repair or uninstall.
				if (e.Status == 0 && WizardViewModel.LaunchAction == LaunchAction.Install)
				{
					if (WizardViewModel.AllowDllImports)
					{
						// The config folder is resolved one level above the target path.
						var expertsIni = Path.Combine(WizardViewModel.TargetPath, @"..\config\experts.ini");
						var iniExists = File.Exists(expertsIni);
						Bootstrapper.Engine.Log(LogLevel.Verbose, "Attempting setting Dll Imports");

						try
						{
							// OpenWrite does not truncate an existing file, so the single byte
							// written below leaves the rest of the file unchanged.
							using (var experts = File.OpenWrite(expertsIni))
							{
								if (iniExists)
								{
									experts.Seek(20, SeekOrigin.Begin);
									experts.Write(new byte[] { 1 }, 0, 1);
								}
								else
								{
									// With no existing file, a fixed 4388-byte layout is written,
									// zero-filled except for the bytes set here.
									byte[] buffer = new byte[4388];
									buffer[0] = 144;
									buffer[1] = 1;
									foreach (var index in new[] { 4, 8, 12, 20, 24, 28 })
										buffer[index] = 1;
									experts.Write(buffer, 0, buffer.Length);
								}
								Bootstrapper.Engine.Log(LogLevel.Verbose, "Allow Dll Imports was set");
							}
						}
						catch (Exception)
						{
							// The failure is only logged and flagged in DllImportsFailed, so the
							// install itself still counts as a success.
							Bootstrapper.Engine.Log(LogLevel.Error, "Setting DLL Imports flag failed. Falling back to message on exit.");
							WizardViewModel.DllImportsFailed = true;
						}
					}
					if (WizardViewModel.AddToTrusted)
					{
						var currentUser = Registry.CurrentUser;
						// Each domain key is opened or created only so that its subdomain key can
						// be created beneath it. It is then disposed at once. Three domains are
						// handled, one pair of calls each.
						GetOrCreateSubKey(currentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains", "azureedge.net", false)?.Dispose();
						CreateSubdomainKeyAndValue(currentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains", "azureedge.net", @"prodstorage", 2);
						GetOrCreateSubKey(currentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains", "acuitytrading.com", false)?.Dispose();
						CreateSubdomainKeyAndValue(currentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains", "acuitytrading.com", @"dashboard", 2);
						GetOrCreateSubKey(currentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains", "blob.core.windows.net", false)?.Dispose();
						CreateSubdomainKeyAndValue(currentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains", "blob.core.windows.net", @"acuitytrading", 2);
					}
				}
			}));
			HandleCancellation(e);
		}

		/// <summary>
		/// Sets the subdomain key's "https" DWORD to zone, writing only when the value is missing
		/// or different, so repeated runs leave a matching value alone.
		/// </summary>
		void CreateSubdomainKeyAndValue(RegistryKey currentUserKey, string domainsKeyLocation, string domain, string subdomain, int zone)
		{
			using var httpsKey = GetOrCreateSubKey(currentUserKey, $@"{domainsKeyLocation}\{domain}", subdomain, true);
			var httpsValue = httpsKey.GetValue("https");
			if (httpsValue == null || Convert.ToInt32(httpsValue) != zone)
			{
				httpsKey.SetValue("https", zone, RegistryValueKind.DWord);
			}
		}

		/// <summary>
		/// Returns the existing subkey when OpenSubKey finds it. Otherwise it creates the subkey
		/// through CreateSubKey, which opens a new key for writing whatever the writable flag says.
		/// </summary>
		public RegistryKey GetOrCreateSubKey(RegistryKey registryKey, string parentKeyLocation, string key, bool writable)
		{
			string subKey = $@"{parentKeyLocation}\{key}";
			return registryKey.OpenSubKey(subKey, writable) ?? CreateSubKey(registryKey, parentKeyLocation, key);
		}

		/// <summary>
		/// The parent key must already exist; each failed step shows a message to the user.
		/// </summary>
		public RegistryKey CreateSubKey(RegistryKey registryKey, string parentKeyLocation, string key)
		{
			using var parentKey = registryKey.OpenSubKey(parentKeyLocation, true);
			if (parentKey == null)
				WixBootstrapper.ShowMessage("Failed to add sites to trusted");
			var subKey = parentKey.CreateSubKey(key);
			if (subKey == null)
				WixBootstrapper.ShowMessage("Failed to add sites to trusted");
			return subKey;
		}

		/// <summary>
		/// Unlike the other progress handlers, this sets Progress directly on the event's thread
		/// instead of through the dispatcher.
		/// </summary>
		private void Bootstrapper_Progress(object sender, ProgressEventArgs e)
		{
			Progress = e.OverallPercentage;
			HandleCancellation(e);
		}

		private void Bootstrapper_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
		{
		    // Progress is updated only when the UI is visible, but cancellation is still honoured
		    // when it is hidden.
		    if (WizardViewModel.IsVisible)
		    {
                WixBootstrapper.BootstrapperDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Progress = e.OverallPercentage;
                }));
            }

			HandleCancellation(e);
		}

		private void Bootstrapper_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
		{
			HandleCancellation(e);
		}

		/// <summary>
		/// Runs before each package. It renames mapped files back to their keys so the package sees
		/// the names it expects, and on uninstall it removes the icons folder.
		/// </summary>
		private void Bootstrapper_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
		{
			Bootstrapper.Engine.Log(LogLevel.Standard, "Entering Bootstrapper_ExecutePackageBegin");
			var targetPath = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\JalrotraExpertAdvisor\MT4", "InstallDir", string.Empty)?.ToString();

			if (!String.IsNullOrEmpty(targetPath))
			{
				var map = WixBootstrapper.NameMap;
				// A map stored by an earlier ExecutePackageComplete replaces the in-memory one,
				// minus one fixed key that is dropped so it is not renamed back.
				var nameMapStr = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\JalrotraExpertAdvisor\MT4", "NameMap", "").ToString();
				if (!String.IsNullOrEmpty(nameMapStr))
				{
					map = JsonConvert.DeserializeObject<Dictionary<string,string>>(nameMapStr);
					if (map.ContainsKey("Jalrotra Technical Analysis")) {
						map.Remove("Jalrotra Technical Analysis");
					}
				}

				// This is the reverse direction: for {"A":"B"}, Experts\B.ex4 moves back to
				// Experts\A.ex4.
				map.ToList().ForEach(c =>
				{
					var expertPath = Path.Combine(targetPath, "Experts", $"{c.Value}.ex4");
					if (File.Exists(expertPath))
						File.Move(expertPath, Path.Combine(targetPath, "Experts", $"{c.Key}.ex4"));
					var eaPath = Path.Combine(targetPath, @"Files\MT4EA\JalrotraEA", $"{c.Value}.ex4");
					if (File.Exists(eaPath))
						File.Move(eaPath, Path.Combine(targetPath, @"Files\MT4EA\JalrotraEA", $"{c.Key}.ex4"));
				});

				// The icons folder is deleted here on uninstall because ExecutePackageComplete
				// skips writing icons in that case.
				if (WizardViewModel.LaunchAction == LaunchAction.Uninstall && Directory.Exists(Path.Combine(targetPath, @"Files\MT4EA\icons")))
				{
					Directory.Delete(Path.Combine(targetPath, @"Files\MT4EA\icons"), true);
				}
			}

		    if (WizardViewModel.IsVisible)
		    {
		        WixBootstrapper.BootstrapperDispatcher.BeginInvoke(DispatcherPriority.Background,
		            new Action(() => { AddProgressEntry(e.PackageId, ActionType.Execute); }));
		    }

			HandleCancellation(e);
		}

		/// <summary>
		/// Setting Cancel on the event's Result is how the engine learns to stop. It happens only
		/// after the wizard sets ShouldCancel, and the result is otherwise left unchanged.
		/// </summary>
		private void HandleCancellation(ResultEventArgs e)
		{
			if (!WizardViewModel.ShouldCancel) return;
			e.Result = Result.Cancel;
		}

		/// <summary>
		/// Sets Description by formatting the matching resource string with the package id. Any
		/// action type outside the five listed throws.
		/// </summary>
		private void AddProgressEntry(string packageId, ActionType actionType)
		{
			switch (actionType)
			{
				case ActionType.Execute:
					Description = String.Format(Resources._Resource.Installing, packageId);
					break;

				case ActionType.Copy:
					Description = String.Format(Resources._Resource.Copying, packageId);
					break;

				case ActionType.Download:
					Description = String.Format(Resources._Resource.Downloading, packageId);
					break;

				case ActionType.Extract:
					Description = String.Format(Resources._Resource.Extracting, packageId);
					break;

				case ActionType.Caching:
					Description = String.Format(Resources._Resource.Caching, packageId);
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(actionType), actionType, null);
			}
		}


		private void Bootstrapper_CacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs e)
		{
			// Logs the status as eight hex digits; the handler does nothing else apart from
			// honouring cancellation.
			Bootstrapper.Engine.Log(LogLevel.Verbose, $"CacheAcquire status {e.Status:x8}. Removing progress entry {e.PackageOrContainerId} (cache)");
			HandleCancellation(e);
		}

		private void Bootstrapper_CacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e)
		{
		    if (WizardViewModel.IsVisible)
		    {
		        WixBootstrapper.BootstrapperDispatcher.BeginInvoke(DispatcherPriority.Background,
		            new Action(() => { AddProgressEntry(e.PackageOrContainerId, e.Operation.ToActionType()); }));
		    }

			HandleCancellation(e);
		}

		private void Bootstrapper_CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
		{
		    if (WizardViewModel.IsVisible)
		    {
		        WixBootstrapper.BootstrapperDispatcher.BeginInvoke(DispatcherPriority.Background,
		            new Action(() => { Progress = (int) ((100m*e.Progress)/e.Total); }));
		    }

			HandleCancellation(e);
		}
	}
}
