using System;
using System.ComponentModel;
using evdaro.Localization;

namespace evdaro.Communication.Wpf
{
	/// <summary>
	/// A property grid category whose name is read from the framework string table.
	/// A CategoryAttribute given a resource key, e.g. [LocalizedCategory("EnhancedSettings")].
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class LocalizedCategory : CategoryAttribute
	{
		public LocalizedCategory(string resourceKey)
			: base(resourceKey)
		{
		}

		/// <summary>
		/// Called once by Category; an unknown key shows as itself.
		/// </summary>
		protected override string GetLocalizedString(string value)
		{
			return WpfLocalization.GetText(FrameworkStrings.ResourceManager, value);
		}
	}
}
