using System;
using System.Windows.Input;

namespace evdaro.Assorted
{
	/// <summary>
	/// The key of a key press seen by the global KeyboardListener, as a WPF Key.
	/// </summary>
	public class RawKeyEventArgs : EventArgs
	{
		/// <summary>
		/// Built from a Windows virtual-key code.
		/// </summary>
		public RawKeyEventArgs(int virtualKeyCode)
		{
			Key = KeyInterop.KeyFromVirtualKey(virtualKeyCode);
		}

		public Key Key { get; }
	}
}
