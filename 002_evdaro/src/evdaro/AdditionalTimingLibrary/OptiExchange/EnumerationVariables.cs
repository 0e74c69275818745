/*
 * Enumerations for exchange settings and change tracking: change reasons, display shift and output
 * modes, finish modes, legacy wind codes and log levels.
 */
namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
	public enum ChangeReasons
	{
		/// <summary>
		/// NoReason is -1, apart from the reasons numbered from 0, so a zero-initialised field
		/// reads as PushFromUser.
		/// </summary>
		NoReason = -1,
		PushFromUser = 0,
		DataChanged = 1,
		BibOrLaneMarked = 2,
		WholeListDelete = 3,
		TimingCellUpdate = 4,
		DragAndDropTimingCell = 5,
		RightClickInsertTime = 6,
		UserHasErasedATime = 7,
		Disqualification = 8,
		ManualEditEntryTime = 9,
		NonImportantCellUpdate = 10,
		InsertANewRowInModel = 11,
		UserHasDeletedARow = 12,
		NewGroupStart = 13,
		UserChangedToAHeatWithNoResultsInIt = 14,
		PushStartlistFromUser = 15,
	}

	public enum DisplayDaytimeShiftModes
	{
		NoShift,
		ShiftTwoDigitsRight,
	}

	public enum DisplayOutputModes
	{
		Runtime,
		Daytime
	}

	public enum FinishModes
	{
		Regular,
		Automatic,
		Continous,
	}

	public enum LegacyWindMeasurements
	{
		/// <summary>
		/// Codes run from 0 to 7, and an unset field reads as Unknown.
		/// </summary>
		Unknown = 0,
		NoFunction1 = 1,
		NoFunction2 = 2,
		TwentySeconds = 3,
		ThirteenSeconds = 4,
		TenSeconds = 5,
		FiveSeconds = 6,
		NoMeasurement = 7,
	}

	public enum LogLevels
	{
		Information = 0,
		Warning = 1,
		Error = 2,
		Exception = 3,
		Debug = 4,
	}
}
