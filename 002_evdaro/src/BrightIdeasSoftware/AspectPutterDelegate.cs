namespace BrightIdeasSoftware
{
	/// <summary>
	/// This delegate is used to put a new value into an aspect
	/// </summary>
	/// <param name="rowObject">The row object to be modified</param>
	/// <param name="newValue">The new value for the property in the model object</param>
	public delegate void AspectPutterDelegate(object rowObject, object newValue);
}
