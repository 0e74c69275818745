/*
 * Enumerations for exchanged race data: distance types, impulse reasons, result states with OK at
 * zero, wind measurement modes and wind units.
 */
namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
#pragma warning disable 1591

	public enum DistanceTypes
	{
		Regular,

		User,

		Hurdles,

		Relay,

		Steeplechase,
	}

	public enum ImpulseReasons
	{
		Live = 0,
		Changed,
	}

	public enum States
	{
		OK,
		DNS,
		DNF,
		DSQ,
		CAN,
		SUR,
		DQR,
		DQB,
		DQA,
		PAF,
		GAF,
		FAL,
		DRL,
		FR1,
		FR2,
		FR3,
		FR4,
		FR5,
	}

	public enum WindMeasurements
	{
		/// <summary>
		/// Explicit values fix the numbering of these codes, with the parameter-driven mode at 0.
		/// </summary>
		Measurement_AccordingToParameters = 0,

		Measurement_None = 1,

		Measurement_5Seconds = 2,

		Measurement_10Seconds = 3,

		Measurement_13Seconds = 4,

		Measurement_10SecondsWith10SecondsDelay = 5,

		Measurement_8Seconds = 6,

		Measurement_12Seconds = 7,
	}

	public enum WindUnits
	{
		MilesPerHour = 0,

		MetersPerSecond = 1,

		FeetsPerSecond = 2,
	}
}
