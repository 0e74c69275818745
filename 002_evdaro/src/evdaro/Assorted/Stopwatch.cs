using System.Collections.Generic;

namespace evdaro.Assorted
{
	/// <summary>
	/// Named stopwatches for quick timing measurements (e.g. of a render pass).
	/// Named measurements; files that also import System.Diagnostics write System.Diagnostics.Stopwatch for the framework class.
	/// </summary>
	public static class Stopwatch
	{
		static readonly Dictionary<string, System.Diagnostics.Stopwatch> watches = new Dictionary<string, System.Diagnostics.Stopwatch>();

		/// <summary>
		/// Restarts the measurement of that name from zero (a null name counts as "") and returns its stopwatch,
		/// whose Elapsed then tells the time since this call.
		/// </summary>
		public static System.Diagnostics.Stopwatch Start(string name)
		{
			lock (watches)
			{
				System.Diagnostics.Stopwatch watch;
				if (!watches.TryGetValue(name ?? "", out watch))
				{
					watch = new System.Diagnostics.Stopwatch();
					watches[name ?? ""] = watch;
				}
				watch.Restart();
				return watch;
			}
		}
	}
}
