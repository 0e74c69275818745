namespace PelraVik.OptiC3
{
	/// <summary>
	/// Debug trace of the WTN traffic, written to the default log.
	/// </summary>
	internal static class Logic
	{
		internal static void Log(string message)
		{
			evdaro.Logging.Logging.DefaultLogging?.Log(message, false);
		}
	}
}
