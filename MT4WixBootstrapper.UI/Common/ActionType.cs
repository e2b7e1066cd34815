using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MT4WixBootstrapper.UI.Common
{
	/// <summary>
	/// What the progress page says the engine is doing with a package.
	/// </summary>
	public enum ActionType
	{
		Execute,
		Copy,
		Download,
		Extract,
		Caching
	}

	public static class CacheOperationExtensions
	{
		public static ActionType ToActionType(this CacheOperation operation)
		{
			switch (operation)
			{
				case CacheOperation.Copy: return ActionType.Copy;
				case CacheOperation.Download: return ActionType.Download;
				case CacheOperation.Extract: return ActionType.Extract;
				default: return ActionType.Caching;
			}
		}
	}
}
