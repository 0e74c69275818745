/*
 * Enumerates the named key actions: None, which is zero and so the default for a field of this
 * type, then frame and marker navigation, zoom steps, recording, and playback toggles.
 */
using IDCam;

namespace IDCam.Library
{
	public enum KeyboardMeanings
	{
		None,
		Help,
		FirstFrame,
		LeftFrame,
		RightFrame,
		LastFrame,
		FirstRecordMarker,
		LeftRecordMarker,
		RightRecordMarker,
		LastRecordMarker,
		FirstEvaluationMarker,
		LeftEvaluationMarker,
		RightEvaluationMarker,
		LastEvaluationMarker,
		ToggleAutomaticShowLastRecording,
		ToggleJumpToNextRecordingOnly,
		Record,
		StartRecord,
		StopRecord,
		GainFocus,
		ZoomIn,
		ZoomOut,
		ResetZoom,
		Zoom2,
		Zoom3,
		Zoom4,
		Zoom5,
		AddEvaluationMarker,
		FadeOutPassings,
		ToggleAllowRecording,
		PlayPause,
		ImpulseRecord
	}
}
