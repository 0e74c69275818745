using System.Data;
using System.Linq;
using IDCam;
using IDCam.Localization;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests
{
	/// <summary>
	/// The program's windows where their rules run without WPF: the transponder file read by the
	/// transponder-mapping window, and the frame-count text of the open-competition list.
	/// </summary>
	[TestClass]
	public class IDCamTests
	{
		[TestMethod]
		public void TransponderFile_CodeBibLines_FillCodeAndBibRows()
		{
			// The table as Settings builds it.
			var mapping = new DataTable("TransponderMapping");
			mapping.Columns.Add("Code", typeof(string));
			mapping.Columns.Add("Bib", typeof(string));

			TransponderMappingFile.Load(mapping, new[] { "1001;17", "1002,,18 1003", "lonely", "", "1004\t19" });

			var rows = mapping.Rows.Cast<DataRow>().Select(r => r["Code"] + "=" + r["Bib"]).ToArray();
			CollectionAssert.AreEqual(new[] { "1001=17", "1002=18", "1003=18", "1004=19" }, rows);
		}

		[TestMethod]
		public void ExistingCompetition_FrameCountText_FollowsCount()
		{
			var competition = new ExistingCompetition();
			var changed = new System.Collections.Generic.List<string>();
			competition.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
			Assert.AreEqual("No Frames", competition.FrameCountString, "not counted yet");

			competition.FramesCount = 0;
			Assert.AreEqual(Strings.NoFrames, competition.FrameCountString);
			competition.FramesCount = 1;
			Assert.AreEqual(Strings.OneFrame, competition.FrameCountString);
			competition.FramesCount = 250;
			StringAssert.Contains(competition.FrameCountString, "250");
			CollectionAssert.Contains(changed, "FrameCountString");
		}
	}
}
