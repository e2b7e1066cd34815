using MT4ExpertAdvisor.Code;
using MT4ExpertAdvisor.Code.Model;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace MT4ExpertAdvisor.InlineBrowser
{
    /// <summary>
    /// Shows a widget's page on the chart, as WindowFactory.ShowInlineBrowser starts it, with the
    /// arguments {HandleId} {the program's first window} {url} {chart} {version} {title}: without a
    /// border, embedded in the chart window whose handle is HandleId and filling it, or as a plain
    /// window when that handle is not a window. What the page posts goes to the program.
    /// </summary>
    public partial class BrowserWindow : Window
    {
        private const int GWL_STYLE = -16, WS_CHILD = 0x40000000, WS_POPUP = unchecked((int)0x80000000), WM_CLOSE = 0x10;
        private readonly IntPtr _chart;
        private readonly string _url;
        private readonly SymbolsPipe _pipe;
        private string _allSymbols;

        [STAThread]
        public static void Main(string[] args)
        {
            new Application().Run(new BrowserWindow(args));
        }

        public BrowserWindow(string[] args)
        {
            InitializeComponent();
            _chart = new IntPtr(long.Parse(args[0]));
            _url = args[2];
            Title = args[5].Replace("_", " ");
            if (IsWindow(_chart))
            {
                WindowStyle = WindowStyle.None;
                ShowInTaskbar = false;
            }
            _pipe = new SymbolsPipe($"InlineBrowserSymbols{args[0]}_Outbound", this);
            browser.WebMessageReceived += (s, e) => _ = _pipe.Send(e.WebMessageAsJson, $"InlineBrowser{args[0]}");
            browser.NavigationCompleted += (s, e) => ShareSymbols();
        }

        /// <summary>
        /// Embeds the window in the chart. WindowFactory.CloseInlineBrowser sends WM_CLOSE to
        /// this process's top-level windows, which a child window is not, so a hidden top-level
        /// window takes it and closes this one.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (!IsWindow(_chart))
                return;
            var handle = new WindowInteropHelper(this).Handle;
            SetWindowLong(handle, GWL_STYLE, (GetWindowLong(handle, GWL_STYLE) | WS_CHILD) & ~WS_POPUP);
            SetParent(handle, _chart);
            Fill(handle);
            new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Background, (s, a) => Fill(handle), Dispatcher);

            var closer = new HwndSource(new HwndSourceParameters(Title) { WindowStyle = 0 });
            closer.AddHook((IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
            {
                if (msg == WM_CLOSE)
                    Close();
                return IntPtr.Zero;
            });
        }

        protected override async void OnContentRendered(EventArgs e)
        {
            browser.CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties() { UserDataFolder = Path.Combine(Path.GetTempPath(), "MTBrowserCache") };
            await browser.EnsureCoreWebView2Async();
            browser.Source = new Uri(_url);
        }

        /// <summary>
        /// Keeps the terminal's symbols for the page, which gets them as window.allSymbols once it
        /// has loaded.
        /// </summary>
        public void ShareSymbols(string allSymbols)
        {
            _allSymbols = allSymbols;
            Dispatcher.BeginInvoke(new Action(ShareSymbols));
        }

        private async void ShareSymbols()
        {
            if (_allSymbols != null && browser.CoreWebView2 != null)
                await browser.ExecuteScriptAsync($"window.allSymbols = {_allSymbols};");
        }

        private void Fill(IntPtr handle)
        {
            GetClientRect(_chart, out var client);
            MoveWindow(handle, 0, 0, client.right, client.bottom, true);
        }

        [DllImport("user32.dll")]
        private static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, out Rectangle lpRect);

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        /// <summary>
        /// Takes the program's ALLSYMBOLS message, on the pipe that the program sends it to.
        /// </summary>
        private class SymbolsPipe : AbstractPipe
        {
            private readonly BrowserWindow _window;

            public SymbolsPipe(string name, BrowserWindow window) : base(name)
            {
                _window = window;
            }

            protected override Task HandleMessage(string message)
            {
                if (message.StartsWith("ALLSYMBOLS:"))
                    _window.ShareSymbols(message.Substring("ALLSYMBOLS:".Length));
                return Task.CompletedTask;
            }
        }
    }
}
