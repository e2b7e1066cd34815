/*
 * Opens the widget chosen at startup, either as a separate WPF window or inside an external inline
 * browser process. CreateWidget reads the saved settings for the widget, builds its page URL
 * through WidgetUrl or directly, and passes it to ShowInlineBrowser, which starts the helper
 * executable with handles and values on its command line, then opens named pipes to it. Every URL
 * carries a symbolsId from SymbolsManager.SaveSymbols, so building one uploads the symbol lists
 * first. The user32 imports enumerate windows, giving the helper the first top-level window of
 * this process and later sending a message to each helper window.
 */
using MT4ExpertAdvisor.Code.Model;
using MT4ExpertAdvisor.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace MT4ExpertAdvisor.Code
{
    /// <summary>
    /// Static-only helper; InlineBrowserProcess is the state shared between starting and closing
    /// the helper.
    /// </summary>
    class WindowFactory
    {
        /// <summary>
        /// Set by ShowInlineBrowser before the start attempt and not cleared in this class; while
        /// it is non-null ShowInlineBrowser returns at once.
        /// </summary>
        public static Process InlineBrowserProcess = null;

        /// <summary>
        /// CloseInlineBrowser sends through it; SendMessage returns only after the target window
        /// has processed the message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Calls the callback for each top-level window of one thread; WindowHandles calls it per
        /// helper thread.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool EnumThreadWindows(uint dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

        public delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern int GetActiveWindow();

        [DllImport("user32.dll")]
        private static extern int GetParent(int hWnd);

        /// <summary>
        /// Yields the id of the process owning a window, which GetRootWindowsOfProcess compares
        /// with a process id.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        /// <summary>
        /// With a zero parent this walks the top-level windows; the callback returns true to keep
        /// going.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr hWndParent, WindowEnumProc lpEnumFunc, IntPtr lParam);
        public delegate bool WindowEnumProc(IntPtr hwnd, IntPtr lparam);

        /// <summary>
        /// Runs IEVersion.Get and IEVersion.Check, then opens the widget chosen by App.ParamWidget.
        /// </summary>
        public static void Show()
        {
            IEVersion.Get();
            IEVersion.Check();

            CreateWidget(App.ParamWidget);
        }

        /// <summary>
        /// Starts the helper executable only while InlineBrowserProcess is null. After a successful
        /// start it creates the inline browser pipe, sends the symbol list and the inline-mode
        /// notice on background tasks, then loads synonyms.
        /// </summary>
        private static void ShowInlineBrowser(string widgetUrl, string title)
        {
            if (InlineBrowserProcess != null)
            {
                return;
            }

            // Top-level windows owned by this process, in enumeration order; only the first is
            // used, so at least one must exist.
            var windows = GetRootWindowsOfProcess(Process.GetCurrentProcess().Id);

            // The helper gets space-separated arguments: App.HandleId, the first window, the URL,
            // the chart, the entry assembly version and the title. Spaces in the URL become %20
            // and callers turn spaces in the title into underscores, since a space left in either
            // would shift every later argument; example: My Title arrives as My_Title.
            InlineBrowserProcess = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @".\MT4ExpertAdvisor.InlineBrowser.exe"),
                    Arguments = $"{App.HandleId} {windows[0]} {widgetUrl.Replace(" ", "%20")} {App.ParamChart} {Assembly.GetEntryAssembly().GetName().Version} {title}",
                    CreateNoWindow = true,
                    UseShellExecute = false
                }
            };
            InlineBrowserProcess.Exited += Process_Exited;
            try
            {
                InlineBrowserProcess.Start();
            }
            catch
            {
                // If the executable cannot be started, the research terminal widget is opened
                // instead, in its own window, and no inline browser pipes are set up.
                new ResearchTerminalWindow().Show();
                return;
            }

            // The pipe name includes App.HandleId, so instances with different handles use
            // different pipes.
            App.InlineBrowserPipe = new InlineBrowserPipe($"InlineBrowser{App.HandleId}");
            // Fire-and-forget: the send runs on a thread-pool task that is not awaited, so
            // ShowInlineBrowser does not wait for the helper to read the symbols, and any
            // exception stays inside the task.
            Task.Run(async () =>
            {
                await App.InlineBrowserPipe.Send($"ALLSYMBOLS:{JsonConvert.SerializeObject(App.Symbols)}", $"InlineBrowserSymbols{App.HandleId}_Outbound");
            });

            // Tells the main communication pipe that the widget now runs inline, also without
            // waiting.
            Task.Run(async () =>
            {
                await App.CommunicationPipe.Send("INLINEMODE");
            });

            // Runs after the pipes are set up; for SignalCenter and AnalysisIQ it sends
            // INITCANDLES on the communication pipe.
            Symbol.Load();
        }

        /// <summary>
        /// Sends message 0x10 to every window found on the helper's threads; does nothing when no
        /// helper was created and leaves InlineBrowserProcess set.
        /// </summary>
        public static void CloseInlineBrowser()
        {
            if (InlineBrowserProcess != null)
            {
                var handles = WindowHandles(InlineBrowserProcess);
                for (int j = 0; j < handles.Count; j++)
                {
                    SendMessage(handles[j], 0x10, IntPtr.Zero, IntPtr.Zero);
                }
            }
        }

        private static void Process_Exited(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Collects the top-level windows of every thread of the given process; the check is on
        /// InlineBrowserProcess, but the argument is enumerated, and the shown caller passes the
        /// helper. Any error, such as failing to read the threads, ends enumeration and returns the
        /// handles gathered so far, possibly none.
        /// </summary>
        public static List<IntPtr> WindowHandles(Process process)
        {
            var handles = new List<IntPtr>();

            try
            {
                if (InlineBrowserProcess != null)
                {
                    foreach (ProcessThread thread in process.Threads)
                    {
                        // The lambda adds each handle and returns true, so every window of the
                        // thread is visited.
                        EnumThreadWindows((uint)thread.Id, (hWnd, lParam) => { handles.Add(hWnd); return true; }, IntPtr.Zero);
                    }
                }
            }
            catch
            {
            }

            return handles;
        }

        /// <summary>
        /// Each case rereads the settings file and opens a separate window when IsSeparateWindow is
        /// set, otherwise shows the widget inline with a title looked up in Config.NameMap by a
        /// fixed display name, spaces turned into underscores. None, and any value without a case,
        /// does nothing. Building a URL calls SymbolsManager.SaveSymbols, which can wait about ten
        /// seconds and shuts the application down on failure.
        /// </summary>
        public static void CreateWidget(Widget widget)
        {
            switch (widget)
            {
                case Widget.None:
                    break;
                case Widget.LinearGauge:
                    if (SettingsManager.GetSettings().IsSeparateWindow)
                    {
                        new LinearGaugeWindow().Show();
                    }
                    else
                    {
                        // The lookup key must match a Config.NameMap entry exactly.
                        ShowInlineBrowser(WidgetUrl(widget), Config.NameMap["Jalrotra Linear Gauge"].Replace(" ", "_"));
                    }
                    break;
                case Widget.MarketAlerts:
                    if (SettingsManager.GetSettings().IsSeparateWindow)
                    {
                        new MarketAlertsWindow().Show();
                    }
                    else
                    {
                        ShowInlineBrowser(WidgetUrl(widget), Config.NameMap["Jalrotra Market Alerts"].Replace(" ", "_"));
                    }
                    break;
                case Widget.ResearchTerminal:
                    if (SettingsManager.GetSettings().IsSeparateWindow)
                    {
                        new ResearchTerminalWindow().Show();
                    }
                    else
                    {
                        ShowInlineBrowser(WidgetUrl(widget), Config.NameMap["Jalrotra Research Terminal"].Replace(" ", "_"));
                    }
                    break;
                case Widget.DowJonesNews:
                    if (SettingsManager.GetSettings().IsSeparateWindow)
                    {
                        new DowJonesNewsWindow().Show();
                    }
                    else
                    {
                        ShowInlineBrowser(WidgetUrl(widget), Config.NameMap["Jalrotra Dow Jones News"].Replace(" ", "_"));
                    }
                    break;
                case Widget.CalendarPage:
                    if (SettingsManager.GetSettings().IsSeparateWindow)
                    {
                        new CalendarPageWindow().Show();
                    }
                    else
                    {
                        // Calendar, events, AnalysisIQ, AssetIQ and assets overview build their
                        // URLs here, and WidgetUrl returns null for them. Balance and equity use
                        // the invariant culture so the decimal separator is a dot in every locale,
                        // e.g. 1234.5 rather than 1234,5.
                        ShowInlineBrowser($"{Config.Domain}/Widgets/Widget?widgetname=CalendarPage&apikey={Broker.ApiKey}&lang={Lang.ForWidget}&ismt5=true&chart={App.ParamChart}&metatraderUserId={App.MetatraderUserId}&symbolsId={SymbolsManager.SaveSymbols()}&timezoneOffset={App.TimezoneOffset}&metatraderServer={App.ParamServer}&balance={App.Balance.ToString(CultureInfo.InvariantCulture)}&equity={App.Equity.ToString(CultureInfo.InvariantCulture)}", Config.NameMap["Jalrotra Calendar"].Replace(" ", "_"));
                    }
                    break;
                case Widget.EventsPage:
                    if (SettingsManager.GetSettings().IsSeparateWindow)
                    {
                        new EventsPageWindow().Show();
                    }
                    else
                    {
                        // Same query as the calendar case with a different widgetname value and
                        // title key.
                        ShowInlineBrowser($"{Config.Domain}/Widgets/Widget?widgetname=AcuityCalendar&apikey={Broker.ApiKey}&lang={Lang.ForWidget}&ismt5=true&chart={App.ParamChart}&metatraderUserId={App.MetatraderUserId}&symbolsId={SymbolsManager.SaveSymbols()}&timezoneOffset={App.TimezoneOffset}&metatraderServer={App.ParamServer}&balance={App.Balance.ToString(CultureInfo.InvariantCulture)}&equity={App.Equity.ToString(CultureInfo.InvariantCulture)}", Config.NameMap["Jalrotra Events"].Replace(" ", "_"));
                    }
                    break;
                case Widget.SignalCenter:
                    if (SettingsManager.GetSettings().IsSeparateWindow)
                    {
                        new SignalCenterWindow().Show();
                    }
                    else
                    {
                        ShowInlineBrowser(WidgetUrl(widget), Config.NameMap["Signal Centre Trade Ideas"].Replace(" ", "_"));
                    }
                    break;
                case Widget.AnalysisIQ:
                    if (SettingsManager.GetSettings().IsSeparateWindow)
                    {
                        new AnalysisIQWindow().Show();
                    }
                    else
                    {
                        ShowInlineBrowser($"{Config.Domain}/Widgets/Widget?widgetname=acuityanalysisiq&apikey={Broker.ApiKey}&lang={Lang.ForWidget}&ismt5=true&chart={App.ParamChart}&metatraderUserId={App.MetatraderUserId}&symbolsId={SymbolsManager.SaveSymbols()}&timezoneOffset={App.TimezoneOffset}&metatraderServer={App.ParamServer}&balance={App.Balance.ToString(CultureInfo.InvariantCulture)}&equity={App.Equity.ToString(CultureInfo.InvariantCulture)}", Config.NameMap["Jalrotra AnalysisIQ"].Replace(" ", "_"));
                    }
                    break;
                case Widget.AssetIQ:
                    // The lookup may download synonyms first; its bool result is ignored, and a
                    // null or empty id means the symbol has no asset.
                    Symbol.TryGetAssetId(App.ParamSymbol, out var assetIdString);
                    if (string.IsNullOrEmpty(assetIdString))
                    {
                        // Reports the unmatched symbol name, escaped for the query, with an
                        // asynchronous request that nothing waits for; the user then sees a
                        // message and no widget opens.
                        using (var wc = new WebClient())
                        {
                            wc.Encoding = Encoding.UTF8;
                            wc.DownloadDataAsync(new Uri($"{Config.FailedSymbolUrl}?apiKey={Broker.ApiKey}&assetName={Uri.EscapeDataString(App.ParamSymbol)}"));
                        }
                        MessageBox.Show(_Resource.InstrumentNotAvailableAssetIQ);
                        return;
                    }

                    // Reached only with a non-empty asset id, which the inline URL passes as
                    // assetId.
                    if (SettingsManager.GetSettings().IsSeparateWindow)
                    {
                        new AssetIQWindow().Show();
                    }
                    else
                    {
                        ShowInlineBrowser($"{Config.Domain}/Widgets/Widget?widgetname=acuityassetiq&apikey={Broker.ApiKey}&lang={Lang.ForWidget}&ismt5=true&assetId={assetIdString}&chart={App.ParamChart}&metatraderUserId={App.MetatraderUserId}&symbolsId={SymbolsManager.SaveSymbols()}&timezoneOffset={App.TimezoneOffset}&metatraderServer={App.ParamServer}&balance={App.Balance.ToString(CultureInfo.InvariantCulture)}&equity={App.Equity.ToString(CultureInfo.InvariantCulture)}", Config.NameMap["Jalrotra AssetIQ"].Replace(" ", "_"));
                    }
                    break;
                case Widget.JalrotraResearchTerminal:
                    if (SettingsManager.GetSettings().IsSeparateWindow)
                    {
                        new ResearchPortalWindow().Show();
                    }
                    else
                    {
                        // This key ends with a space and so differs from the ResearchTerminal key;
                        // both must exist in Config.NameMap.
                        ShowInlineBrowser(WidgetUrl(widget), Config.NameMap["Jalrotra Research Terminal "].Replace(" ", "_"));
                    }
                    break;
                case Widget.AssetsOverview:
                    if (SettingsManager.GetSettings().IsSeparateWindow)
                    {
                        new AssetsOverviewWindow().Show();
                    }
                    else
                    {
                        ShowInlineBrowser($"{Config.Domain}/Widgets/Widget?widgetname=acuityassetsoverview&apikey={Broker.ApiKey}&lang={Lang.ForWidget}&ismt5=true&chart={App.ParamChart}&metatraderUserId={App.MetatraderUserId}&symbolsId={SymbolsManager.SaveSymbols()}&timezoneOffset={App.TimezoneOffset}&metatraderServer={App.ParamServer}&balance={App.Balance.ToString(CultureInfo.InvariantCulture)}&equity={App.Equity.ToString(CultureInfo.InvariantCulture)}", Config.NameMap["Jalrotra Assets Overview"].Replace(" ", "_"));
                    }
                    break;
            }
        }

        /// <summary>
        /// The page of a widget whose window loads the same URL as its inline branch.
        /// </summary>
        public static string WidgetUrl(Widget widget)
        {
            switch (widget)
            {
                case Widget.LinearGauge:
                {
                    // When no asset matches, assetId is null and the query carries assetId= with
                    // an empty value.
                    Symbol.TryGetAssetId(App.ParamSymbol, out var assetId);
                    return $"{Config.Domain}/widget/linearsecond?apikey={Broker.ApiKey}&lang={Lang.ForWidget}&ismt5=true&assetId={assetId}&chart={App.ParamChart}&symbolsId={SymbolsManager.SaveSymbols()}&timezoneOffset={App.TimezoneOffset}&metatraderUserId={App.MetatraderUserId}&metatraderServer={App.ParamServer}&balance={App.Balance.ToString(CultureInfo.InvariantCulture)}&equity={App.Equity.ToString(CultureInfo.InvariantCulture)}";
                }
                case Widget.MarketAlerts:
                    return $"{Config.Domain}/widget/marketalerts?apikey={Broker.ApiKey}&lang={Lang.ForWidget}&ismt5=true&chart={App.ParamChart}&symbolsId={SymbolsManager.SaveSymbols()}&timezoneOffset={App.TimezoneOffset}&metatraderUserId={App.MetatraderUserId}&metatraderServer={App.ParamServer}&balance={App.Balance.ToString(CultureInfo.InvariantCulture)}&equity={App.Equity.ToString(CultureInfo.InvariantCulture)}";
                case Widget.ResearchTerminal:
                    return $"{Config.Domain}/widget/researchterminal?apikey={Broker.ApiKey}&lang={Lang.ForWidget}&ismt5=true&chart={App.ParamChart}&metatraderUserId={App.MetatraderUserId}&symbolsId={SymbolsManager.SaveSymbols()}&timezoneOffset={App.TimezoneOffset}&metatraderServer={App.ParamServer}&balance={App.Balance.ToString(CultureInfo.InvariantCulture)}&equity={App.Equity.ToString(CultureInfo.InvariantCulture)}";
                case Widget.DowJonesNews:
                {
                    Symbol.TryGetAssetId(App.ParamSymbol, out var assetId);
                    // The raw symbol name is escaped so characters such as & or spaces cannot
                    // break the query.
                    return $"{Config.Domain}/Widgets/Widget?widgetname=dowjonesnews&apikey={Broker.ApiKey}&lang={Lang.ForWidget}&ismt5=true&chart={App.ParamChart}&symbolsId={SymbolsManager.SaveSymbols()}&symbol={Uri.EscapeDataString(App.ParamSymbol)}&assetId={assetId}&timezoneOffset={App.TimezoneOffset}&metatraderUserId={App.MetatraderUserId}&metatraderServer={App.ParamServer}&balance={App.Balance.ToString(CultureInfo.InvariantCulture)}&equity={App.Equity.ToString(CultureInfo.InvariantCulture)}";
                }
                case Widget.SignalCenter:
                    // Keeps the first three characters and upper-cases the rest, e.g. en-us
                    // becomes en-US; a language string shorter than three characters makes
                    // Substring throw.
                    return $"{Config.Domain}/Widgets/Widget?widgetname=SignalCentre&apikey={Broker.ApiKey}&lang={Lang.ForWidget.Substring(0, 3)}{Lang.ForWidget.Substring(3).ToUpperInvariant()}&ismt5=true&chart={App.ParamChart}&metatraderUserId={App.MetatraderUserId}&symbolsId={SymbolsManager.SaveSymbols()}&timezoneOffset={App.TimezoneOffset}&metatraderServer={App.ParamServer}&balance={App.Balance.ToString(CultureInfo.InvariantCulture)}&equity={App.Equity.ToString(CultureInfo.InvariantCulture)}";
                case Widget.JalrotraResearchTerminal:
                    return $"{Config.Domain}/Widgets/Widget?widgetname=acuityresearchterminal&apikey={Broker.ApiKey}&lang={Lang.ForWidget}&ismt5=true&chart={App.ParamChart}&metatraderUserId={App.MetatraderUserId}&symbolsId={SymbolsManager.SaveSymbols()}&timezoneOffset={App.TimezoneOffset}&metatraderServer={App.ParamServer}&balance={App.Balance.ToString(CultureInfo.InvariantCulture)}&equity={App.Equity.ToString(CultureInfo.InvariantCulture)}";
                default:
                    // Widgets whose URLs are built in CreateWidget get null here.
                    return null;
            }
        }

        /// <summary>
        /// Keeps the top-level windows whose owning process id equals pid, in enumeration order;
        /// example: A (pid 10), B (pid 20), C (pid 10) with pid 10 give [A, C].
        /// </summary>
        private static List<IntPtr> GetRootWindowsOfProcess(int pid)
        {
            var rootWindows = GetChildWindows(IntPtr.Zero);
            var processRootWindows = new List<IntPtr>();
            foreach (var hWnd in rootWindows)
            {
                uint lpdwProcessId;
                GetWindowThreadProcessId(hWnd, out lpdwProcessId);
                if (lpdwProcessId == pid)
                    processRootWindows.Add(hWnd);
            }
            return processRootWindows;
        }

        public static List<IntPtr> GetChildWindows(IntPtr parent)
        {
            List<IntPtr> result = new List<IntPtr>();
            // The GCHandle lets the native callback reach the managed list through lParam; it is
            // freed in finally even if enumeration throws.
            GCHandle listHandle = GCHandle.Alloc(result);
            try
            {
                // Passed straight to the synchronous call, which keeps the delegate alive while
                // native code calls EnumWindow to fill the list.
                WindowEnumProc childProc = new WindowEnumProc(EnumWindow);
                EnumChildWindows(parent, childProc, GCHandle.ToIntPtr(listHandle));
            }
            finally
            {
                if (listHandle.IsAllocated)
                    listHandle.Free();
            }
            return result;
        }

        /// <summary>
        /// Recovers the list from the GCHandle pointer and appends the handle; returning true
        /// continues enumeration.
        /// </summary>
        private static bool EnumWindow(IntPtr handle, IntPtr pointer)
        {
            GCHandle gch = GCHandle.FromIntPtr(pointer);
            List<IntPtr> list = gch.Target as List<IntPtr>;
            list.Add(handle);
            return true;
        }
    }
}
