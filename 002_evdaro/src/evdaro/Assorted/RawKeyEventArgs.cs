// RawKeyEventArgs: the key of a key press seen by the global KeyboardListener.
using System;
using System.Windows.Input;

namespace evdaro.Assorted
{
	/// <summary>
	/// A key pressed anywhere in the system, as a WPF Key.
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
