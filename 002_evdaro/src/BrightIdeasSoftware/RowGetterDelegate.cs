namespace BrightIdeasSoftware
{
	/// <summary>
	/// RowGetterDelegate can be used to specify how rows are supplied as well
	/// as how many rows a source contains.
	/// </summary>
	/// <param name="rowIndex">The index of the row to be returned. 0 &lt;= rowIndex &lt; VirtualListSource.GetObjectCount()</param>
	/// <returns>The model object at the requested row</returns>
	public delegate object RowGetterDelegate(int rowIndex);
}
