namespace BrightIdeasSoftware
{
	/// <summary>
	/// This delegate is used to get the check state for a row.
	/// </summary>
	/// <param name="rowObject">The model object for the row</param>
	/// <returns>The check state of the given row</returns>
	public delegate bool CheckStateGetterDelegate(object rowObject);
}
