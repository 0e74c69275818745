namespace BrightIdeasSoftware
{
	/// <summary>
	/// This delegate is used to extracts the key after grouping by a given method
	/// </summary>
	public delegate object GroupKeyGetterDelegate(object rowObject);
}
