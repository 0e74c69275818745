// Stands in for ComponentOne's C1.C1Excel.C1XLBook (an Excel workbook); the program only names the type.
namespace C1.C1Excel
{
	public class C1XLBook
	{
	}
}
