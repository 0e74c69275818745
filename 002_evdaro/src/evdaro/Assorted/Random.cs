namespace evdaro.Assorted
{
	/// <summary>
	/// Thread-safe random numbers for simulated test data.
	/// One shared generator behind a lock; callers name it Assorted.Random so that System.Random stays as it is.
	/// </summary>
	public static class Random
	{
		static readonly System.Random generator = new System.Random();

		/// <summary>
		/// A value from <paramref name="minValue"/> to <paramref name="maxValue"/> rounded to
		/// <paramref name="decimals"/> places, e.g. Next(-5, 5, 1) gives values like -3.7 or 4.1.
		/// </summary>
		public static double Next(double minValue, double maxValue, int decimals)
		{
			double sample;
			lock (generator)
				sample = generator.NextDouble();
			return System.Math.Round(minValue + sample * (maxValue - minValue), decimals, System.MidpointRounding.AwayFromZero);
		}
	}
}
