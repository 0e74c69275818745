using System.Resources;

namespace evdaro.Localization
{
	/// <summary>
	/// Base of each assembly's Localization class; looks texts up in a resource table.
	/// Each assembly derives one class that names its own string table; the static GetText does the lookup
	/// for all of them.
	/// </summary>
	public abstract class WpfLocalization
	{
		/// <summary>
		/// The resource table this assembly's texts come from.
		/// </summary>
		public abstract ResourceManager GetResourceManager();

		/// <summary>
		/// Reads key in the current UI culture and fills {0}, {1}... with args (no args: the text as it stands).
		/// A key the table lacks comes back as the key itself, so a missing text shows its name, never a guess.
		/// </summary>
		public static string GetText(ResourceManager resourceManager, string key, params object[] args)
		{
			string text = resourceManager.GetString(key);

			if (text == null)
				return key;

			return text.Localize(args);
		}
	}
}
