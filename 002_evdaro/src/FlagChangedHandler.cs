/// <summary>
/// Callback that receives a single boolean value, with no sender argument.
/// </summary>
internal delegate void FlagChangedHandler(bool value);
