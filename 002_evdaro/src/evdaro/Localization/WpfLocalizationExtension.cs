using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows.Markup;

namespace evdaro.Localization
{
	/// <summary>
	/// Base of each assembly's XAML LocalizationExtension.
	/// Markup extension that turns a resource key into its text, e.g. {loc:Localization SomeKey}.
	/// </summary>
	public abstract class WpfLocalizationExtension : MarkupExtension
	{
		private static readonly Dictionary<Type, ResourceManager> resourceManagers = new Dictionary<Type, ResourceManager>();

		protected WpfLocalizationExtension(string localizationKey)
		{
			LocalizationKey = localizationKey;
		}

		/// <summary>
		/// The resource key the text is read with.
		/// </summary>
		public string LocalizationKey { get; private set; }

		/// <summary>
		/// Reads the key from the table of the WpfLocalization class that stands in the deriving extension's
		/// namespace; without such a class the key itself is shown.
		/// </summary>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			ResourceManager resourceManager = FindResourceManager(GetType());

			return resourceManager == null ? LocalizationKey : WpfLocalization.GetText(resourceManager, LocalizationKey);
		}

		private static ResourceManager FindResourceManager(Type extensionType)
		{
			lock (resourceManagers)
			{
				if (!resourceManagers.TryGetValue(extensionType, out ResourceManager resourceManager))
				{
					Type localizationType = extensionType.Assembly.GetTypes().FirstOrDefault(t =>
						t.Namespace == extensionType.Namespace && !t.IsAbstract && typeof(WpfLocalization).IsAssignableFrom(t));

					if (localizationType != null)
						resourceManager = ((WpfLocalization)Activator.CreateInstance(localizationType, true)).GetResourceManager();

					resourceManagers[extensionType] = resourceManager;
				}

				return resourceManager;
			}
		}
	}
}
