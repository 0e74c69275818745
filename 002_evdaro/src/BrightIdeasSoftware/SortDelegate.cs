using System.Windows.Forms;

namespace BrightIdeasSoftware
{
	/// <summary>
	/// Objects of this class are responsible for actually sorting the ObjectListView.
	/// In reality, the ObjectListView delegates all key sorting duties to an IComparer.
	/// The main reason for having this delegate is that it allows a sort operation to
	/// be cancelled by setting the Cancelled property to true.
	/// </summary>
	public delegate void SortDelegate(OLVColumn column, SortOrder sortOrder);
}
