// Stand-in for the maker's SoftwareUpdate service (its update feed is not available): it finds no update.
using System.Windows;

namespace SoftwareUpdate
{
	public class SoftwareUpdateServiceSettings
	{
		SoftwareUpdateServiceSettings(string productName)
		{
			ProductName = productName;
		}

		internal string ProductName { get; }

		public static SoftwareUpdateServiceSettings ForDaldemex(string productName) => new SoftwareUpdateServiceSettings(productName);

		public static SoftwareUpdateServiceSettings ForEvdaro(string productName) => new SoftwareUpdateServiceSettings(productName);
	}

	public class SoftwareUpdateService
	{
		readonly SoftwareUpdateServiceSettings settings;

		public SoftwareUpdateService(SoftwareUpdateServiceSettings settings)
		{
			this.settings = settings;
		}

		/// <summary>
		/// The silent check at start: no update is found, so nothing is shown.
		/// </summary>
		public void AutomaticallyCheckForUpdates()
		{
		}

		/// <summary>
		/// No update is found; with <paramref name="showNoUpdateMessage"/> the user is told so. False: the program
		/// keeps running.
		/// </summary>
		public bool? CheckForUpdatesAndShowDialog(object owner, bool showNoUpdateMessage)
		{
			if (showNoUpdateMessage)
				MessageBox.Show("No update available for " + settings.ProductName + ".", settings.ProductName);
			return false;
		}
	}
}
