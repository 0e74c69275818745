// Stands in for ObjectListView's OLVListItem and OLVColumn, which the program's BrightIdeasSoftware delegates name.
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
	public class OLVListItem : ListViewItem
	{
	}

	public class OLVColumn : ColumnHeader
	{
	}
}
