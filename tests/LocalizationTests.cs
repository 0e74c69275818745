using System.Reflection;
using System.Resources;
using evdaro.Communication.Wpf;
using evdaro.Competition;
using evdaro.Localization;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests
{
	[TestClass]
	public class LocalizationTests
	{
		/// <summary>
		/// Every lookup goes through the designer class's ResourceManager, so these checks also
		/// fail when the table is embedded under another name than the designer expects.
		/// </summary>
		private static ResourceManager IDCamStrings
		{
			get { return IDCam.Localization.Strings.ResourceManager; }
		}

		[TestMethod]
		public void GetTextReadsTheShippedTableThroughTheDesigner()
		{
			// Texts differ from their keys, so a resource embedded under the wrong name cannot pass by echoing the key.
			Assert.AreEqual("All competitions found", WpfLocalization.GetText(IDCamStrings, "AllCompetitionsFound"));
			// Keys may hold spaces, and here key and text differ only in case.
			Assert.AreEqual("Professional dongle", WpfLocalization.GetText(IDCamStrings, "Professional Dongle"));
			Assert.AreEqual("New competition", IDCam.Localization.Strings.NewCompetition);
		}

		[TestMethod]
		public void FormatKeysFillTheirPlaceholdersInTheCurrentCulture()
		{
			Assert.AreEqual("Delete 7 frames between 10:00:01 and 10:00:05?",
				WpfLocalization.GetText(IDCamStrings, "RecordsWindow_DeleteBetween", "10:00:01", "10:00:05", "7"));

			// Without arguments (the XAML extensions) the text stays as it is.
			Assert.AreEqual("Camera {0}: {1}", WpfLocalization.GetText(IDCamStrings, "FrameMarkerString"));

			// The comma culture turns 1.5 into "1,5", so arguments are formatted in the current
			// culture, not the invariant one.
			Assert.AreEqual("Camera 2: 1,5", CommunicationTests.InCommaCulture(() => WpfLocalization.GetText(IDCamStrings, "FrameMarkerString", 2, 1.5)));
		}

		[TestMethod]
		public void UnknownKeysShowAsTheirOwnName()
		{
			// An unknown key comes back unchanged even when arguments are given; they are not
			// formatted into it.
			Assert.AreEqual("NoSuchKey", WpfLocalization.GetText(IDCamStrings, "NoSuchKey", "ignored"));
			Assert.AreEqual("NoSuchCategory", new LocalizedCategory("NoSuchCategory").Category);
		}

		[TestMethod]
		public void AttributesReadTheFrameworkTable()
		{
			FieldInfo field = typeof(Precision).GetField(nameof(Precision.p1_100));
			Assert.AreEqual("1/100", field.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>().Description);
			Assert.AreEqual("Enhanced settings", new LocalizedCategory("EnhancedSettings").Category);
			Assert.AreEqual("Device type", new LocalizedDisplayName("DeviceType").DisplayName);
		}
	}
}
