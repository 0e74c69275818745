using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using evdaro.Licensing.Xml;
using IDCam.Licensing;

namespace Tests
{
	/// <summary>
	/// The program's licence files: the licence library's stand-in refuses every licence, and the restriction
	/// manager reports why.
	/// </summary>
	[TestClass]
	public class LicensingTests
	{
		[TestMethod]
		public void LicenseFiles_AreRefused_AndTheReasonIsReported()
		{
			// A random, initially empty folder, so no licence file is found at first.
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			try
			{
				var none = new LicenseRestrictionManager("IDCam", new[] { dir });
				Assert.AreEqual(LicensingStates.NoLicenseFilePresent, none.Check());
				Assert.IsFalse(none.HasAnyLicense);

				File.WriteAllText(Path.Combine(dir, "IDCam.main.lic"), "<License><Product Name=\"IDCam\" /></License>");
				File.WriteAllText(Path.Combine(dir, "IDCam.other.lic"), "not xml");
				var manager = new LicenseRestrictionManager("IDCam", new[] { dir });
				// Both "IDCam.*.lic" files are listed, the non-XML one included, and the result is
				// a parsing error.
				Assert.AreEqual(LicensingStates.LicenseParsingError, manager.Check());
				Assert.IsTrue(manager.HasAnyLicense);
				Assert.AreEqual(2, manager.Licenses.Count);
				Assert.IsFalse(manager.Licenses.Exists(a => a.IsInstalled));
				// The error text gives the reason.
				StringAssert.Contains(manager.License.LicenseErrorText, "no public key");
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
