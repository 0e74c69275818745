/*
 * Camera setting enumerations: arrival direction, feature bits, channel edges, gamma, output
 * format, rotation, software type and sync state. Every enum except Arrivals gives explicit
 * values, so their numbers do not depend on declaration order.
 */
namespace PelraVik.OptiC3
{
	public enum Arrivals
	{
		LeftToRight,
		RightToLeft,
	}

	/// <summary>
	/// Each feature has its own bit, so one value can hold any combination; None is zero.
	/// </summary>
	[System.Flags]
	public enum CameraFeatures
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

	public enum ChannelTypes
	{
		Falling = 0,
		Rising = 1,
		Both = 2,
	}

	public enum Gammas
	{
		Off = 0,
		HighContrast = 1,
		Gamma22 = 2,
		Gamma20 = 3,
		Gamma18 = 4,
		Gamma155 = 5,
	}

	/// <summary>
	/// Linescan formats are 0, 1, 5 and 6, and area formats are 2 to 4.
	/// </summary>
	public enum OutputFormats
	{
		Linescan_1920 = 0,
		Linescan_2016 = 1,

		Area_1024x768_Highspeed = 2,
		Area_1920x1080 = 3,
		Area_2016x360_Highspeed = 4,
		Linescan_4176 = 5,
		Linescan_HiRes_3616 = 6,
	}

	public enum Rotations
	{
		Normal = 0,
		Rotate = 1,
		Mirror = 2,
		/// <summary>
		/// RotateMirror equals Rotate (1) plus Mirror (2) numerically, although the enum is not
		/// marked Flags.
		/// </summary>
		RotateMirror = 3,
	}

	public enum SoftwareTypes
	{
		IDCam = 0,
		Opti = 1,
		TimedVideoSystem = 2,
	}


	public enum SyncStates
	{
		/// <summary>
		/// Unknown is listed first but has the value 3, so a zero-initialised SyncStates field
		/// reads as Unsynced.
		/// </summary>
		Unknown = 3,
		Unsynced = 0,
		SyncedToManual = 1,
		SyncedToImpulse = 2,
	}
}
