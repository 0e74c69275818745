using System;
using evdaro.Competition;

namespace PelraVik.OptiC3
{
	/// <summary>
	/// Carries a motion detection state together with the Time it applies to.
	/// </summary>
	public class MotionDetectionChangedEventArgs : EventArgs
	{
		public bool IsMotionDetected { get; set; }

		public Time Time { get; set; }
	}
}
