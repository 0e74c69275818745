namespace BrightIdeasSoftware
{
	/// <summary>
	/// This delegate is for formatting rows. This is the single, simplest way to give a row
	/// a different look. You do not need the cell rendering machinery: just change the colors
	/// or fonts on the OLVListItem that is provided to this method.
	/// </summary>
	/// <remarks>
	/// This method is called just before the row is added to the ListView.
	/// You can change the font, colors, indentation -- whatever -- any properties in the OLVListItem
	/// that will affect how the cell is displayed.
	/// </remarks>
	/// <param name="olvItem">The OLVListItem that is about to be added</param>
	public delegate void RowFormatterDelegate(OLVListItem olvItem);
}
