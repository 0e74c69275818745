namespace BrightIdeasSoftware
{
	/// <summary>
	/// This delegate is used to get an aspect from an row object
	/// </summary>
	/// <param name="rowObject">The row object to be investigated</param>
	/// <returns>The value of the aspect</returns>
	public delegate object AspectGetterDelegate(object rowObject);
}
