using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace evdaro.Assorted
{
	/// <summary>
	/// Process-wide helpers (bitness, clipboard, single instance, sleep prevention, UI language, assembly resolving). Files that also import System must keep writing System.Environment for the framework class.
	/// </summary>
	public static class Environment
	{
		[DllImport("kernel32.dll")]
		static extern uint SetThreadExecutionState(uint esFlags);

		[DllImport("user32.dll")]
		static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

		const uint ES_CONTINUOUS = 0x80000000, ES_SYSTEM_REQUIRED = 0x00000001;
		const int SW_RESTORE = 9;

		/// <summary>Kept for the life of the process; while it is held, other instances see the program as running.</summary>
		static Mutex singleInstanceMutex;

		/// <summary>
		/// True in a 64-bit process; picks the x64 or x86 folder of native libraries.
		/// </summary>
		public static bool IsX64 => IntPtr.Size == 8;

		/// <summary>
		/// True when the operating system runs on an ARM processor (32 or 64 bit).
		/// </summary>
		public static bool IsOSArm
		{
			get
			{
				Architecture a = RuntimeInformation.OSArchitecture;
				return a == Architecture.Arm || a == Architecture.Arm64;
			}
		}

		/// <summary>
		/// Puts the text on the clipboard (an empty or null text clears it). Off an STA thread the work runs on a
		/// short-lived STA thread; a clipboard held by another program is retried for about a second.
		/// </summary>
		public static void CopyToClipboard(string text)
		{
			Action copy = () =>
			{
				if (string.IsNullOrEmpty(text))
					System.Windows.Forms.Clipboard.Clear();
				else
					System.Windows.Forms.Clipboard.SetDataObject(text, true, 10, 100);
			};
			if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
			{
				copy();
				return;
			}
			Exception error = null;
			var thread = new Thread(() => { try { copy(); } catch (Exception e) { error = e; } });
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>
		/// AssemblyResolve handler for obfuscated or merged builds, where a reference may name another version or
		/// key of an assembly: it returns a loaded assembly with the same simple name, else the file of that name
		/// (.dll or .exe) from the program folder, else null. Satellite resource assemblies are left alone.
		/// </summary>
		public static Assembly AssemblyResolveForObfuscation(object sender, ResolveEventArgs args)
		{
			var name = new AssemblyName(args.Name);
			if (name.Name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
				return null;

			Assembly loaded = AppDomain.CurrentDomain.GetAssemblies()
				.FirstOrDefault(a => string.Equals(a.GetName().Name, name.Name, StringComparison.OrdinalIgnoreCase));
			if (loaded != null)
				return loaded;

			foreach (string extension in new[] { ".dll", ".exe" })
			{
				string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name.Name + extension);
				if (File.Exists(file))
					return Assembly.LoadFrom(file);
			}
			return null;
		}

		/// <summary>
		/// Returns true when no other instance of this program runs in the user's session. Otherwise the other
		/// instance's main window is brought to the front and, with <paramref name="exitIfRunning"/>, this process
		/// ends at once; without it, false is returned.
		/// </summary>
		public static bool CheckIsSingleInstance(bool exitIfRunning)
		{
			string name = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
			bool createdNew;
			var mutex = new Mutex(true, @"Local\" + name + ".SingleInstance", out createdNew);
			if (createdNew)
			{
				singleInstanceMutex = mutex;
				return true;
			}
			mutex.Dispose();

			Process current = Process.GetCurrentProcess();
			Process other = Process.GetProcessesByName(current.ProcessName).FirstOrDefault(p => p.Id != current.Id && p.MainWindowHandle != IntPtr.Zero);
			if (other != null)
			{
				ShowWindowAsync(other.MainWindowHandle, SW_RESTORE);
				SetForegroundWindow(other.MainWindowHandle);
			}
			if (exitIfRunning)
				System.Environment.Exit(0);
			return false;
		}

		/// <summary>
		/// Replaces every character that is not allowed in a file name by <paramref name="replacement"/>. An empty
		/// file name falls back to <paramref name="fallbackName"/> (made safe the same way).
		/// </summary>
		public static string GetSafeFilename(string filename, string fallbackName, char replacement)
		{
			if (string.IsNullOrWhiteSpace(filename))
				filename = fallbackName ?? "";
			char[] invalid = Path.GetInvalidFileNameChars();
			return new string(filename.Select(c => invalid.Contains(c) ? replacement : c).ToArray());
		}

		/// <summary>
		/// Keeps the PC from going to sleep while the calling thread lives (call it on the UI thread).
		/// Has no effect where the Windows call is missing.
		/// </summary>
		public static void PreventSystemToSleep()
		{
			try
			{
				SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
			{
			}
		}

		/// <summary>
		/// Sets the UI language (e.g. "de" or "en-US") of the calling thread and of threads started later. An empty
		/// or unknown name leaves the system language in place.
		/// </summary>
		public static void SetLanguage(string language)
		{
			if (string.IsNullOrWhiteSpace(language))
				return;
			CultureInfo culture;
			try
			{
				culture = CultureInfo.GetCultureInfo(language.Trim());
			}
			catch (CultureNotFoundException)
			{
				return;
			}
			Thread.CurrentThread.CurrentUICulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = culture;
		}
	}
}
