using System;
using System.Runtime.InteropServices;
using evdaro.Competition;

namespace evdaro.Assorted
{
	/// <summary>
	/// Sets the PC clock to a time of day (Windows SetLocalTime); fails softly where that is not allowed.
	/// Sets the PC clock. Timing code calls this on a sync impulse and goes on whatever the outcome.
	/// </summary>
	public static class SystemTime
	{
		[StructLayout(LayoutKind.Sequential)]
		struct SYSTEMTIME
		{
			public ushort Year, Month, DayOfWeek, Day, Hour, Minute, Second, Milliseconds;
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool SetLocalTime(ref SYSTEMTIME time);

		/// <summary>
		/// Sets the local PC clock to <paramref name="time"/> as a time of day on the date nearest to now.
		/// Returns false, without throwing, for a null time, when the right to set the clock is missing, or on a system without the Windows call.
		/// </summary>
		public static bool Set(Time time)
		{
			if (time == null)
				return false;
			DateTime target = time.ToDateTimeNear(DateTime.Now);
			var st = new SYSTEMTIME
			{
				Year = (ushort)target.Year, Month = (ushort)target.Month, DayOfWeek = (ushort)target.DayOfWeek, Day = (ushort)target.Day,
				Hour = (ushort)target.Hour, Minute = (ushort)target.Minute, Second = (ushort)target.Second, Milliseconds = (ushort)target.Millisecond
			};
			try
			{
				return SetLocalTime(ref st);
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is NotSupportedException || e is System.Security.SecurityException)
			{
				return false;
			}
		}
	}
}
