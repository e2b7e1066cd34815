// Stands in for Burn's host, which is Windows-only: it creates the installer's interface (the BA)
// through BootstrapperApplicationFactory, as Burn does, and runs the package with BurnEngine.
// Usage: Burn.exe install|uninstall full|quiet <package folder> [Name=Value ...]
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var variables = args.Skip(3).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(a => a[0], a => a[1]);
			var engine = new BurnEngine(args[2], variables);
			var command = BurnEngine.Command(args[0] == "uninstall" ? LaunchAction.Uninstall : LaunchAction.Install, args[1] == "full" ? Display.Full : Display.None);
			return engine.Run(new BootstrapperApplicationFactory().Create(engine, ref command));
		}
	}
}
