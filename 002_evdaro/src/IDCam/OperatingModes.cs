/*
 * Two input modes: Keyboard, which is zero and the default, and Mouse.
 */
namespace IDCam
{
	public enum OperatingModes
	{
		Keyboard,
		Mouse
	}
}
