using System.Resources;

namespace evdaro.Localization
{
	/// <summary>
	/// The framework's own string table (Strings.resx beside this file).
	/// Texts of the framework attributes (enum display names, property grid categories and names).
	/// Embedded under the manifest name "evdaro.Localization.Strings".
	/// </summary>
	internal static class FrameworkStrings
	{
		private static ResourceManager resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				return resourceManager ?? (resourceManager = new ResourceManager("evdaro.Localization.Strings", typeof(FrameworkStrings).Assembly));
			}
		}
	}
}
