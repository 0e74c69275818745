namespace BrightIdeasSoftware
{
	/// <summary>
	/// This delegate is used to convert a group key into group title
	/// </summary>
	public delegate string GroupKeyToTitleConverterDelegate(object groupKey);
}
