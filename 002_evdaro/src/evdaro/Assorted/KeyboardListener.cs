using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace evdaro.Assorted
{
	/// <summary>
	/// A global low-level keyboard hook that reports key presses while other programs have the focus.
	/// Reports every key press in the session through KeyDown. Create it on a thread with a message loop (the UI
	/// thread); KeyDown runs on that thread right after the hook has returned, so a slow handler cannot make Windows
	/// drop the hook. Dispose removes the hook.
	/// </summary>
	public class KeyboardListener : IDisposable
	{
		const int WH_KEYBOARD_LL = 13, WM_KEYDOWN = 0x0100, WM_SYSKEYDOWN = 0x0104;

		delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", SetLastError = true)]
		static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

		[DllImport("user32.dll", SetLastError = true)]
		static extern bool UnhookWindowsHookEx(IntPtr hhk);

		[DllImport("user32.dll")]
		static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		static extern IntPtr GetModuleHandle(string lpModuleName);

		/// <summary>Held in a field so the garbage collector does not free the delegate Windows calls.</summary>
		readonly LowLevelKeyboardProc hookProc;
		readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
		IntPtr hook;

		public event RawKeyEventHandler KeyDown;

		/// <summary>
		/// Installs the hook; throws Win32Exception when Windows refuses it.
		/// </summary>
		public KeyboardListener()
		{
			hookProc = HookCallback;
			hook = SetWindowsHookEx(WH_KEYBOARD_LL, hookProc, GetModuleHandle(null), 0);
			if (hook == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}

		IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
		{
			if (nCode >= 0 && (wParam == (IntPtr)WM_KEYDOWN || wParam == (IntPtr)WM_SYSKEYDOWN))
			{
				// KBDLLHOOKSTRUCT starts with the virtual-key code.
				var args = new RawKeyEventArgs(Marshal.ReadInt32(lParam));
				dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => KeyDown?.Invoke(this, args)));
			}
			return CallNextHookEx(hook, nCode, wParam, lParam);
		}

		public void Dispose()
		{
			if (hook != IntPtr.Zero)
			{
				UnhookWindowsHookEx(hook);
				hook = IntPtr.Zero;
			}
		}
	}
}
