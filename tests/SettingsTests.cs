using System;
using System.IO;
using System.Xml.Serialization;
using evdaro.Settings;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests
{
	public class SampleSettings : XMLSettings
	{
		public string Name { get; set; } = "default";
		public int Count { get; set; } = 3;
		public FileAttributes Attributes { get; set; }
		public WindowPositionSettings Window { get; set; } = new WindowPositionSettings();
		[XmlIgnore]
		public string RunTimeOnly { get; set; } = "unset";
	}

	[TestClass]
	public class SettingsTests
	{
		private string folder;

		[TestInitialize]
		public void CreateFolder()
		{
			// The folder gets a new GUID name for each test so tests never share files. It is not
			// created here, so each test starts with no folder on disk.
			folder = Path.Combine(Path.GetTempPath(), "SettingsTests-" + Guid.NewGuid().ToString("N"));
		}

		[TestCleanup]
		public void DeleteFolder()
		{
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
		}

		[TestMethod]
		public void SavedSettingsLoadBackAndIgnoredMembersStayOut()
		{
			// The "sub" directory does not exist yet, so Save has to create missing directories on
			// the way to the file.
			string file = Path.Combine(folder, "sub", "settings.xml");
			var settings = XMLSettings.LoadFromFile<SampleSettings>(file, null, null);
			settings.Name = "Finish line";
			settings.Count = 42;
			settings.Attributes = FileAttributes.Hidden | FileAttributes.ReadOnly;
			settings.Window.Left = 10.5;
			settings.Window.Width = 800;
			settings.Window.Maximized = true;
			settings.RunTimeOnly = "changed";
			settings.Save();

			string xml = File.ReadAllText(file);
			StringAssert.Contains(xml, "Finish line");
			// SettingsFilename and the [XmlIgnore] member must stay out of the XML. Only the
			// public settings are written.
			Assert.IsFalse(xml.Contains("RunTimeOnly") || xml.Contains("SettingsFilename"));

			var loaded = XMLSettings.LoadFromFile<SampleSettings>(file);
			Assert.AreEqual(file, loaded.SettingsFilename);
			Assert.AreEqual("Finish line", loaded.Name);
			Assert.AreEqual(42, loaded.Count);
			Assert.AreEqual(FileAttributes.Hidden | FileAttributes.ReadOnly, loaded.Attributes);
			Assert.AreEqual(10.5, loaded.Window.Left);
			Assert.AreEqual(800.0, loaded.Window.Width);
			Assert.IsTrue(loaded.Window.Maximized);
			// An ignored member is not read back, so it keeps its initializer value rather than
			// the value it had when saved.
			Assert.AreEqual("unset", loaded.RunTimeOnly);

			// A second save replaces the file, and the loaded object saves back to where it came from.
			loaded.Count = 7;
			loaded.Save();
			Assert.AreEqual(7, XMLSettings.LoadFromFile<SampleSettings>(file).Count);
			// No ".tmp" file may be left beside the settings file after a save.
			Assert.IsFalse(File.Exists(file + ".tmp"));
		}

		[TestMethod]
		public void MissingFileGivesDefaultsAndBrokenFileOrNoFilenameThrow()
		{
			string file = Path.Combine(folder, "missing.xml");
			var settings = XMLSettings.LoadFromFile<SampleSettings>(file, null, null);
			Assert.AreEqual(file, settings.SettingsFilename);
			Assert.AreEqual("default", settings.Name);
			Assert.AreEqual(3, settings.Count);
			Assert.IsFalse(File.Exists(file));

			// Loading the missing file above wrote nothing, so the folder has to be created before
			// the broken file can be written.
			Directory.CreateDirectory(folder);
			File.WriteAllText(file, "<SampleSettings><Count>not a number");
			// The truncated XML surfaces as InvalidOperationException, the exception XmlSerializer
			// wraps parse errors in.
			Assert.ThrowsExactly<InvalidOperationException>(() => XMLSettings.LoadFromFile<SampleSettings>(file));

			// An instance built without LoadFromFile has no file name to save to.
			Assert.ThrowsExactly<InvalidOperationException>(() => new SampleSettings().Save());
		}
	}
}
