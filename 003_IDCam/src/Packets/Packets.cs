/*
 * Defines the serializable message types used for commands and data: zoom and display moves,
 * recording start, stop and state, seeking by time, frame or bib, frame requests and replies,
 * marker placement and clock sync. All of them are plain property bags with no behaviour.
 * ResetZoom, RequestFrame, StartAutomaticRecording and StopRecording have no members, so the type
 * alone carries the message. SetMarker and FrameWithEvaluationMarker share their marker fields
 * through EvaluationMarkerExchange.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace IDCam.Packets
{
	[Serializable]
	[Obfuscation(Exclude = true)]
	public class SetZoom
	{
		/// <summary>
		/// true: zoom in
		/// false: zoom out
		/// </summary>
		public bool ZoomIn { get; set; }
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class ResetZoom
	{
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class MoveVisibleCameraDisplay
	{
		/// <summary>
		/// System.Drawing.Point has integer coordinates, unlike the System.Windows.Point with
		/// double coordinates used for ClickedPoint below.
		/// </summary>
		public System.Drawing.Point Offset { get; set; }
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class EvaluationMarkerExchange
	{
		public string Description { get; set; }
		/// <summary>
		/// Defaults to Manual, so a marker built without setting Source counts as manual.
		/// </summary>
		public EvaluationSources Source { get; set; } = EvaluationSources.Manual;
		public string Competition { get; set; }
		public string Heat { get; set; }
		public string Lane { get; set; }
		public string Speed { get; set; }
		public string Touch { get; set; }
		public string Transponder { get; set; }
		public string Runtime { get; set; }
		public string Channel { get; set; }
		public string Bib { get; set; }
		/// <summary>
		/// Defaults to TimeSpan.Zero when the sender leaves it unset.
		/// </summary>
		public TimeSpan Timestamp { get; set; } = TimeSpan.Zero;
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class SetMarker : EvaluationMarkerExchange
	{
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class RequestFrame
	{
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class Frame
	{
		/// <summary>
		/// Starts as an empty list, so a new Frame can be filled or iterated without a null check.
		/// </summary>
		public List<FrameImage> Images { get; set; } = new List<FrameImage>();
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class FrameImage
	{
		public TimeSpan Timestamp { get; set; }

		public byte[] Bytes { get; set; }
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class FrameWithEvaluationMarker : EvaluationMarkerExchange
	{
		/// <summary>
		/// Holds one byte array per image and starts empty.
		/// </summary>
		public List<byte[]> Bytes { get; set; } = new List<byte[]>();
		public System.Windows.Point ClickedPoint { get; set; }
		public int ClickedCameraIndex { get; set; }
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class StartAutomaticRecording
	{
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class StartRecording
	{
		/// <summary>
		/// Nullable, so null means no timestamp was supplied, which is distinct from an explicit
		/// TimeSpan.Zero.
		/// </summary>
		public TimeSpan? Timestamp { get; set; } = null;
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class StopRecording
	{
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class RecordingState
	{
		public bool IsRecording { get; set; }
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class SeekTimestamp
	{
		/// <summary>
		/// Defaults to zero, and Channel stays null unless set.
		/// </summary>
		public TimeSpan Timestamp { get; set; } = TimeSpan.Zero;

		public string Channel { get; set; }
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class SeekFrame
	{
		public bool GoToNextFrame { get; set; }
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class SeekBib
	{
		public string Bib { get; set; }
		public string Channel { get; set; }
	}

	[Serializable]
	[Obfuscation(Exclude = true)]
	public class Sync
	{
		public TimeSpan CurrentTime { get; set; } = TimeSpan.Zero;
	}
}
