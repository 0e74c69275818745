namespace BrightIdeasSoftware
{
	/// <summary>
	/// This delegate is used to put the check state for a row.
	/// </summary>
	/// <param name="rowObject">The model object for the row</param>
	/// <param name="newValue">The new value of the check state</param>
	public delegate System.Windows.Forms.CheckState CheckStatePutterDelegate(object rowObject,
		System.Windows.Forms.CheckState newValue);
}
