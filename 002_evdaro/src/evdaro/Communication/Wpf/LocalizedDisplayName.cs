using System;
using System.ComponentModel;
using evdaro.Localization;

namespace evdaro.Communication.Wpf
{
	/// <summary>
	/// A property grid display name read from the framework string table.
	/// A DisplayNameAttribute given a resource key, e.g. [LocalizedDisplayName("DeviceType")].
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
	public class LocalizedDisplayName : DisplayNameAttribute
	{
		public LocalizedDisplayName(string resourceKey)
			: base(resourceKey)
		{
		}

		public override string DisplayName
		{
			get
			{
				return WpfLocalization.GetText(FrameworkStrings.ResourceManager, DisplayNameValue);
			}
		}
	}
}
