using System;
using System.ComponentModel;

namespace evdaro.Localization
{
	/// <summary>
	/// Marks an enum member with a key of the framework string table; Description returns its text.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class LocalizedEnumDisplayName : DescriptionAttribute
	{
		public LocalizedEnumDisplayName(string resourceKey)
			: base(resourceKey)
		{
		}

		public override string Description
		{
			get
			{
				return WpfLocalization.GetText(FrameworkStrings.ResourceManager, DescriptionValue);
			}
		}
	}
}
