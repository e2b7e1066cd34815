// Stands in for the WiX Burn engine, which is Windows-only and loads the installer's interface (the
// BA). It holds the bundle's variables, logs to the console, raises the BA's detect, plan and apply
// callbacks on its own thread when the BA asks, copies the package folder's files into InstallFolder
// (removes them on uninstall) and ends when the BA quits.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
	public class BurnEngine : IBootstrapperEngine
	{
		private const string PackageId = "MT4ExpertAdvisor";
		private const int E_NOTFOUND = unchecked((int)0x80070490), E_MOREDATA = unchecked((int)0x800700EA), E_USEREXIT = unchecked((int)0x80070642);
		private readonly BlockingCollection<Action> _requests = new BlockingCollection<Action>();
		private readonly Dictionary<string, object> _variables;
		private readonly string _packageFolder;
		private IBootstrapperApplication _ba;
		private LaunchAction _plannedAction;
		private int? _exitCode;

		public BurnEngine(string packageFolder, IDictionary<string, string> variables)
		{
			_packageFolder = Path.GetFullPath(packageFolder);
			_variables = variables.ToDictionary(v => v.Key, v => (object)v.Value);
		}

		/// <summary>
		/// What Burn hands the BA: the action to take and whether to show its UI.
		/// </summary>
		public static Command Command(LaunchAction action, Display display)
		{
			object command = new Command();
			typeof(Command).GetField("action", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, action);
			typeof(Command).GetField("display", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, display);
			return (Command)command;
		}

		/// <summary>
		/// Starts the BA, as Burn does, and serves it.
		/// </summary>
		public int Run(IBootstrapperApplication ba)
		{
			ba.OnStartup();
			return Serve(ba);
		}

		/// <summary>
		/// Serves the BA's requests on this thread until it quits, then shuts it down and returns
		/// the code it quit with.
		/// </summary>
		public int Serve(IBootstrapperApplication ba)
		{
			_ba = ba;
			while (_exitCode == null)
				_requests.Take()();
			ba.OnShutdown();
			return _exitCode.Value;
		}

		public void Log(LogLevel level, string message) => Console.WriteLine($"[{level}] {message}");

		public int GetVariableNumeric(string name, out long value)
		{
			value = 0;
			return _variables.TryGetValue(name, out var v) && long.TryParse(v.ToString(), out value) ? 0 : E_NOTFOUND;
		}

		/// <summary>
		/// Writes the value and its terminating null into the caller's buffer of length characters,
		/// or asks for a larger one.
		/// </summary>
		public int GetVariableString(string name, IntPtr buffer, ref int length)
		{
			if (!_variables.TryGetValue(name, out var value))
				return E_NOTFOUND;
			var text = value + "\0";
			if (length < text.Length)
			{
				length = text.Length;
				return E_MOREDATA;
			}
			Marshal.Copy(text.ToCharArray(), 0, buffer, text.Length);
			return 0;
		}

		public void SetVariableNumeric(string name, long value) => _variables[name] = value;

		public void SetVariableString(string name, IntPtr value) => _variables[name] = Marshal.PtrToStringUni(value);

		public void Detect(IntPtr hwndParent) => _requests.Add(() =>
		{
			_ba.OnDetectBegin(false, 1);
			_ba.OnDetectComplete(0);
		});

		public void Plan(LaunchAction action) => _requests.Add(() =>
		{
			_plannedAction = action;
			_ba.OnPlanBegin(1);
			_ba.OnPlanComplete(0);
		});

		public void Apply(IntPtr hwndParent) => _requests.Add(() => _ba.OnApplyComplete(ApplyPlan(), ApplyRestart.None));

		public void Quit(int exitCode) => _requests.Add(() => _exitCode = exitCode);

		private static bool Cancelled(Result result) => result == Result.Cancel;

		/// <summary>
		/// Caches the package's files (on install), then runs the package. A callback that answers
		/// Cancel stops it with the status of a user's cancel.
		/// </summary>
		private int ApplyPlan()
		{
			var files = Directory.GetFiles(_packageFolder, "*", SearchOption.AllDirectories).Select(f => f.Substring(_packageFolder.Length + 1)).ToList();
			if (Cancelled(_ba.OnApplyBegin()))
				return E_USEREXIT;
			for (var i = 0; _plannedAction == LaunchAction.Install && i < files.Count; i++)
			{
				var source = Path.Combine(_packageFolder, files[i]);
				var size = new FileInfo(source).Length;
				if (Cancelled(_ba.OnCacheAcquireBegin(PackageId, files[i], CacheOperation.Copy, source))
					|| Cancelled(_ba.OnCacheAcquireProgress(PackageId, files[i], size, size, 100 * (i + 1) / files.Count))
					|| Cancelled(_ba.OnCacheAcquireComplete(PackageId, files[i], 0, 0)))
					return E_USEREXIT;
			}
			if (Cancelled(_ba.OnExecuteBegin(1)))
				return E_USEREXIT;
			var status = Cancelled(_ba.OnExecutePackageBegin(PackageId, true)) ? E_USEREXIT : Execute(files);
			_ba.OnExecutePackageComplete(PackageId, status, ApplyRestart.None, 0);
			_ba.OnExecuteComplete(status);
			return status;
		}

		/// <summary>
		/// Copies the package's files into InstallFolder, or removes them on uninstall. A cancel
		/// puts back what was done.
		/// </summary>
		private int Execute(List<string> files)
		{
			var installFolder = _variables["InstallFolder"].ToString();
			for (var i = 0; i < files.Count; i++)
			{
				Execute(files[i], installFolder, _plannedAction == LaunchAction.Uninstall);
				var percentage = 100 * (i + 1) / files.Count;
				if (Cancelled(_ba.OnExecuteProgress(PackageId, percentage, percentage)) || Cancelled(_ba.OnProgress(percentage, percentage)))
				{
					files.Take(i + 1).ToList().ForEach(f => Execute(f, installFolder, _plannedAction != LaunchAction.Uninstall));
					return E_USEREXIT;
				}
			}
			return 0;
		}

		private void Execute(string file, string installFolder, bool remove)
		{
			var installed = Path.Combine(installFolder, file);
			if (remove)
			{
				File.Delete(installed);
				return;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(installed));
			File.Copy(Path.Combine(_packageFolder, file), installed, true);
		}

		public void GetPackageCount(out int packageCount) => packageCount = 1;

		public int GetVariableVersion(string name, out long value) => throw new NotSupportedException();

		public int FormatString(string format, StringBuilder result, ref int length) => throw new NotSupportedException();

		public int EscapeString(string text, StringBuilder result, ref int length) => throw new NotSupportedException();

		public void EvaluateCondition(string condition, out bool value) => throw new NotSupportedException();

		public void SendEmbeddedError(int errorCode, string message, int uiHint, out int result) => throw new NotSupportedException();

		public void SendEmbeddedProgress(int progressPercentage, int overallProgressPercentage, out int result) => throw new NotSupportedException();

		public void SetUpdate(string localSource, string downloadSource, long size, UpdateHashType hashType, byte[] hash, int hashLength) => throw new NotSupportedException();

		public void SetLocalSource(string packageOrContainerId, string payloadId, string path) => throw new NotSupportedException();

		public void SetDownloadSource(string packageOrContainerId, string payloadId, string url, string user, string password) => throw new NotSupportedException();

		public void SetVariableVersion(string name, long value) => throw new NotSupportedException();

		public void CloseSplashScreen() { }

		public int Elevate(IntPtr hwndParent) => 0;

		public void LaunchApprovedExe(IntPtr hwndParent, string approvedExeForElevationId, string arguments, int waitForInputIdleTimeout) => throw new NotSupportedException();
	}
}
