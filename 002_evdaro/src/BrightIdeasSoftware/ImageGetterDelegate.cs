namespace BrightIdeasSoftware
{
	/// <summary>
	/// This delegate can be used to return the image selector for a given row object
	/// </summary>
	/// <param name="rowObject">The row model object</param>
	/// <returns>May be an int, a string or null</returns>
	public delegate object ImageGetterDelegate(object rowObject);
}
