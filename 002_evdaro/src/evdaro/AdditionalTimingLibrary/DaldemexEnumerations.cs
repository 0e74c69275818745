/*
 * OptiKeys gives each option its own bit and matches CameraFeatures member for member in name and
 * value; OptiCVersions lists two versions.
 */
namespace evdaro.AdditionalTimingLibrary
{
	public enum OptiCVersions
	{
		OptiC2,
		OptiC3
	}

	[System.Flags]
	public enum OptiKeys
	{
		None = 0,
		HiRes = 1 << 0,
		LinescanRate8000 = 1 << 1,
		LinescanRate15000 = 1 << 2,
		LineDoubling = 1 << 3,
		WirelessTimingNetwork = 1 << 4,
		VoiceOverIp = 1 << 5,
		MotionDetection = 1 << 6,
		Transponder = 1 << 7,
		Motorzoom = 1 << 8,
		ExtremeLux = 1 << 9,
		HighSpeedVideo = 1 << 10,
		RemotePc = 1 << 11,
	}
}
