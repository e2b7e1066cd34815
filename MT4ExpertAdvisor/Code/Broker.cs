/*
 * Decides which expert-advisor widgets this MT4 account may use and mirrors the answer onto disk.
 * It posts the stored API key, server name and account id to the broker server. Each permitted
 * widget's .ex4 file is then copied from the EA folder beside the executable into the experts
 * folder two levels up, and each refused one is deleted there. CheckAccess drives the whole flow:
 * it fills AllowedWidgets from the server's permission names through PermissionWidgetMap before
 * UpdatePermission reads it, so that order must hold. A changed server NameMap renames existing
 * .ex4 files and is saved to the registry and Config, and the API key is cached in a static field
 * backed by the current user's registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using Microsoft.Win32;
using MT4ExpertAdvisor.Code;
using MT4ExpertAdvisor.Code.Model;
using MT4ExpertAdvisor.Resources;
using Newtonsoft.Json;

namespace MT4ExpertAdvisor.Code
{
    public static class Broker
    {
        /// <summary>
        /// Cache for the key; while it is null or empty, the next get reads the registry again.
        /// </summary>
        private static string _apiKey;

        public static string ApiKey
        {
            // Returns the cached key when it is non-empty, otherwise reads APIKey from the
            // registry. Registry.GetValue gives null when the key path is missing and the given
            // default, null, when the value is missing, so the result may be null and nothing
            // useful is cached.
            get
            {
                if (!string.IsNullOrEmpty(_apiKey))
                    return _apiKey;

                _apiKey = (string)Registry.GetValue("HKEY_CURRENT_USER\\Software\\JalrotraExpertAdvisor\\MT4", "APIKey", null);
                return _apiKey;
            }

            // Stores the key in memory first, so the getter returns it even if the registry write
            // below fails.
            set
            {
                _apiKey = value;
                // CreateSubKey opens each level if it exists and creates it if not, building the
                // path one level at a time; each parent is closed once its child is open. Any
                // failure is swallowed, leaving only the in-memory value.
                try
                {
                    var currentUser = Registry.CurrentUser;
                    var software = currentUser.CreateSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    currentUser.Close();
                    var jalrotra = software.CreateSubKey("JalrotraExpertAdvisor", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    software.Close();
                    var mt = jalrotra.CreateSubKey("MT4", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    jalrotra.Close();
                    mt.SetValue("APIKey", _apiKey, RegistryValueKind.String);
                    mt.Close();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Asks the server which widgets the account may use and applies the answer. Returns
        /// Failure only for NoAccountAccess and Success for a Success status, even when the app is
        /// then told to shut down. Every other status and any exception, such as a network or JSON
        /// error, returns ShowLogin after a message is shown.
        /// </summary>
        public static CheckAccessResult CheckAccess(string apiKey)
        {
            try
            {
                using (var wc = new WebClient())
                {

                    wc.Encoding = Encoding.UTF8;
                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    // Sets TLS 1.2 on ServicePointManager for the whole process before the request
                    // is sent, so later connections made through it use it too.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // The API key goes in the query string, while the server name and account id
                    // go in the form-encoded body.
                    var json = wc.UploadString(Config.BrokerServerUrl + "?apikey=" + apiKey, "servername=" + App.ParamServer + "&accountId=" + App.MetatraderUserId);
                    var serverResult = JsonConvert.DeserializeObject<MetatraderAccessModel>(json);
                    // Permission names missing from the map are dropped; e.g. a list of
                    // CanViewAssetIQ plus an unknown name yields just AssetIQ. A missing list
                    // leaves AllowedWidgets null.
                    AllowedWidgets = serverResult.Widgets?.Where(w => PermissionWidgetMap.ContainsKey(w)).Select(w => PermissionWidgetMap[w]).ToList();
                    // Error, WrongKey, NoAccess, NoServerAccess and the default case only show a
                    // message and break, so they fall through to the ShowLogin return at the end.
                    switch (serverResult.Status)
                    {
                        case MetatraderAccessStatus.Error:
                            {
                                System.Windows.MessageBox.Show(_Resource.GeneralError);
                                break;
                            }
                        case MetatraderAccessStatus.WrongKey:
                            {
                                System.Windows.MessageBox.Show(_Resource.IncorrectAPIKey);
                                break;
                            }
                        case MetatraderAccessStatus.NoAccess:
                            {
                                System.Windows.MessageBox.Show(_Resource.AccessDenied);
                                break;
                            }
                        case MetatraderAccessStatus.NoServerAccess:
                            {
                                System.Windows.MessageBox.Show(_Resource.ServerAccessDenied);
                                break;
                            }
                        // The only status that returns Failure instead of ShowLogin.
                        case MetatraderAccessStatus.NoAccountAccess:
                            {
                                System.Windows.MessageBox.Show(_Resource.NoAccountAccess);
                                return CheckAccessResult.Failure;
                            }
                        case MetatraderAccessStatus.Success:
                            {
                                // updateNameMap becomes true if any EA file was added, deleted or
                                // renamed; allowedWidgetCount counts widgets whose EA ends up
                                // installed.
                                var updateNameMap = false;
                                var allowedWidgetCount = 0;

                                // Each call syncs one widget's .ex4 file with AllowedWidgets and
                                // counts it if installed. The |= operator does not short-circuit,
                                // so every call runs even after one has returned true.
                                updateNameMap |= UpdatePermission(Widget.CalendarPage, ref allowedWidgetCount);
                                updateNameMap |= UpdatePermission(Widget.DowJonesNews, ref allowedWidgetCount);
                                updateNameMap |= UpdatePermission(Widget.LinearGauge, ref allowedWidgetCount);
                                updateNameMap |= UpdatePermission(Widget.MarketAlerts, ref allowedWidgetCount);
                                updateNameMap |= UpdatePermission(Widget.ResearchTerminal, ref allowedWidgetCount);
                                updateNameMap |= UpdatePermission(Widget.SignalCenter, ref allowedWidgetCount);
                                updateNameMap |= UpdatePermission(Widget.EventsPage, ref allowedWidgetCount);
                                updateNameMap |= UpdatePermission(Widget.AnalysisIQ, ref allowedWidgetCount);
                                updateNameMap |= UpdatePermission(Widget.AssetIQ, ref allowedWidgetCount);
                                updateNameMap |= UpdatePermission(Widget.JalrotraResearchTerminal, ref allowedWidgetCount);
                                updateNameMap |= UpdatePermission(Widget.AssetsOverview, ref allowedWidgetCount);

                                // Renames run only when the server sent a map and at least one
                                // local entry is missing from it or has a different value; keys
                                // present only on the server do not trigger them.
                                if (serverResult.NameMap != null && Config.NameMap.Any(n => !serverResult.NameMap.ContainsKey(n.Key) || serverResult.NameMap[n.Key] != n.Value))
                                {
                                    // Iterates a copy of the local map, so Config.NameMap can be
                                    // replaced afterwards. For each entry the old file name is the
                                    // local value and the new one is the server value for the same
                                    // key.
                                    Config.NameMap.ToList().ForEach(c =>
                                  {
                                      // Errors are caught per entry, so one failed rename is shown
                                      // and logged and the rest still run; a key absent from the
                                      // server map throws here and only that entry is skipped.
                                      try
                                      {
                                          // For experts
                                          var expertsDir = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "..\\..\\experts");
                                          var old = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "..\\..\\experts\\" + c.Value + ".ex4");
                                          if (File.Exists(old))
                                          {
                                              var @new = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "..\\..\\experts\\" + serverResult.NameMap[c.Key] + ".ex4");
                                              // Skipped when the names differ only in case, and
                                              // when either path would resolve outside the experts
                                              // folder, e.g. a name that climbs out with ..
                                              // segments.
                                              if (c.Value.ToLowerInvariant() != serverResult.NameMap[c.Key].ToLowerInvariant()
                                                  && IsInsideFolder(old, expertsDir) && IsInsideFolder(@new, expertsDir))
                                              {
                                                  // File.Move fails when the destination exists, so an
                                                  // existing file with the new name is deleted first.
                                                  if (File.Exists(@new))
                                                      File.Delete(@new);
                                                  File.Move(old, @new);
                                              }
                                          }

                                          // Same rename for the source copies in the EA folder
                                          // beside the executable, the folder UpdatePermission
                                          // copies from.
                                          var eaDir = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "JalrotraEA");
                                          old = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "JalrotraEA\\" + c.Value + ".ex4");
                                          if (File.Exists(old))
                                          {
                                              var @new = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "JalrotraEA\\" + serverResult.NameMap[c.Key] + ".ex4");
                                              if (c.Value.ToLowerInvariant() != serverResult.NameMap[c.Key].ToLowerInvariant()
                                                  && IsInsideFolder(old, eaDir) && IsInsideFolder(@new, eaDir))
                                              {
                                                  if (File.Exists(@new))
                                                      File.Delete(@new);
                                                  File.Move(old, @new);
                                              }
                                          }
                                      }
                                      catch (Exception e)
                                      {
                                          System.Windows.MessageBox.Show(e.Message);
                                          Logger.Log(e.Message + "\r\n" + e.StackTrace);
                                      }
                                  });
                                    // The new map is saved as JSON in the registry and in Config,
                                    // so later name lookups use the new names; updateNameMap is
                                    // forced true so the user is told to reopen.
                                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\JalrotraExpertAdvisor\\MT4", "NameMap", JsonConvert.SerializeObject(serverResult.NameMap));
                                    Config.NameMap = serverResult.NameMap;
                                    updateNameMap = true;
                                }

                                // No permitted widget is installed: the list is replaced with just
                                // None, whose EA is then installed if its source exists, and the
                                // app shuts down.
                                if (allowedWidgetCount == 0)
                                {
                                    System.Windows.MessageBox.Show(_Resource.NoWidgetAvailable);
                                    AllowedWidgets = new[] { Widget.None };
                                    UpdatePermission(Widget.None, ref allowedWidgetCount);
                                    System.Windows.Application.Current.Shutdown();
                                }
                                else
                                {
                                    // AllowedWidgets is built only from PermissionWidgetMap
                                    // values, none of which is None, so here None counts as
                                    // refused and its EA file is deleted from the experts folder
                                    // if present. The count was taken before this call, so it
                                    // never includes None.
                                    UpdatePermission(Widget.None, ref allowedWidgetCount);
                                    // After file changes the user is told to reopen the EA; if the
                                    // widget this instance was started for is no longer allowed,
                                    // the app also shuts down.
                                    if (updateNameMap)
                                    {
                                        if (AllowedWidgets.Contains(App.ParamWidget))
                                        {
                                            System.Windows.MessageBox.Show(_Resource.PermissionsUpdatedReopenEA);
                                            if (App.ParamWidget == Widget.None)
                                                System.Windows.Application.Current.Shutdown();
                                        }
                                        else
                                        {
                                            System.Windows.MessageBox.Show(_Resource.PermissionsUpdatedReopenEACurrentNotAvailable);
                                            System.Windows.Application.Current.Shutdown();
                                        }
                                    }
                                    else
                                    {
                                        // Nothing changed on disk, but the requested widget is not
                                        // allowed, so the app closes.
                                        if (!AllowedWidgets.Contains(App.ParamWidget))
                                        {
                                            System.Windows.MessageBox.Show(_Resource.WidgetNotAvailable);
                                            System.Windows.Application.Current.Shutdown();
                                        }
                                    }
                                }

                                return CheckAccessResult.Success;
                            }
                        default:
                            {
                                System.Windows.MessageBox.Show(_Resource.UnknownError);
                                break;
                            }
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message + _Resource.PermissionsCheckError);
            }

            return CheckAccessResult.ShowLogin;
        }

        /// <summary>
        /// Makes the experts-folder copy of one widget's EA match its permission and returns true
        /// only when a file was copied or deleted. Installed but refused: deleted, true, not
        /// counted. Missing, allowed and source present: copied, counted, true. Installed and
        /// allowed: counted, false. Anything else returns false uncounted, as does a path resolving
        /// outside its folder.
        /// </summary>
        private static bool UpdatePermission(Widget widget, ref int finalCount)
        {
            try
            {
                // Throws if AllowedWidgets is still null; the catch below then shows the failure
                // message and returns false.
                var allowed = AllowedWidgets.Contains(widget);
                // @new is the installed copy in the experts folder and oldPath is the source in
                // the EA folder beside the executable; both file names come from
                // Config.GetExpertAdvisorName.
                var @new = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "..\\..\\experts\\" + Config.GetExpertAdvisorName(widget) + ".ex4");
                var oldPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "JalrotraEA\\" + Config.GetExpertAdvisorName(widget) + ".ex4");
                if (!IsInsideFolder(@new, Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "..\\..\\experts"))
                    || !IsInsideFolder(oldPath, Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "JalrotraEA")))
                    return false;
                if (File.Exists(@new) && !allowed)
                {
                    File.Delete(@new);
                    return true;
                }
                else
                {
                    if (!File.Exists(@new))
                    {
                        if (File.Exists(oldPath) && allowed)
                        {
                            // File.Copy without overwrite; the target was just checked to be
                            // absent.
                            File.Copy(oldPath, @new);
                            finalCount++;
                            return true;
                        }
                    }
                    else
                    {
                        finalCount++;
                    }
                }
            }
            catch (Exception)
            {
                // Any IO or access error shows a message and reports no change, so the widget is
                // not counted.
                System.Windows.MessageBox.Show(_Resource.FailedToApplyPermissions);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks, ignoring case, that path lies under
        /// folder. Exactly one trailing separator is forced, so a sibling such as experts2 does not
        /// match experts. E.g. folder C:\t\experts and path C:\t\experts\..\x.ex4 resolve to
        /// C:\t\experts\ and C:\t\x.ex4, giving false.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Translates server permission names into widgets when AllowedWidgets is built; no entry
        /// maps to Widget.None.
        /// </summary>
        public static Dictionary<PermissionName, Widget> PermissionWidgetMap = new Dictionary<PermissionName, Widget>() {
            {PermissionName.CanViewLinearSecond, Widget.LinearGauge},
            {PermissionName.CanViewMarketAlertsWidget, Widget.MarketAlerts},
            {PermissionName.CanViewMeldadexCalendarPage, Widget.CalendarPage},
            {PermissionName.CanViewMeldadexDowJonesNewsWidget, Widget.DowJonesNews},
            {PermissionName.CanViewResearchTerminalWidget, Widget.ResearchTerminal},
            {PermissionName.CanViewSignalCentreWidget, Widget.SignalCenter},
            {PermissionName.CanViewJalrotraCalendar, Widget.EventsPage},
            {PermissionName.CanViewAnalysisIQ, Widget.AnalysisIQ},
            {PermissionName.CanViewAssetIQ, Widget.AssetIQ},
            {PermissionName.CanViewJalrotraResearchTerminal, Widget.JalrotraResearchTerminal},
            {PermissionName.CanViewAssetsOverview, Widget.AssetsOverview }
        };

        /// <summary>
        /// Widgets the account may use; null until CheckAccess sets it, and null again if the
        /// server sends no widget list.
        /// </summary>
        public static IEnumerable<Widget> AllowedWidgets;

    }
}
