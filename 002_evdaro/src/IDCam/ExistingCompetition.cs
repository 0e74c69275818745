/*
 * Holds one competition's file path, name and frame count for display. Setting the count raises
 * change notices for both FramesCount and FrameCountString, so bound text refreshes with the
 * number.
 */
namespace IDCam
{
	public class ExistingCompetition : evdaro.Wpf.NotifyPropertyChanged
	{
		public string Filename { get; set; }
		public string Name { get; set; }
		private int _framesCount = -1;
		public int FramesCount
		{
			get
			{
				return _framesCount;
			}
			set
			{
				_framesCount = value;
				OnPropertyChanged("FramesCount");
				OnPropertyChanged("FrameCountString");
			}
		}
		public string FrameCountString
		{
			get
			{
				// -1 is the starting value and marks a count that is not known yet or could not be
				// read.
				if (FramesCount == -1)
					return "No Frames";
				if (FramesCount == 0)
					return Texts.GetText(TextCode.NoFrames);
				else if (FramesCount == 1)
					return Texts.GetText(TextCode.OneFrame);

				return Texts.GetText(TextCode.FramesCount, FramesCount.ToString());
			}
		}
	}
}
