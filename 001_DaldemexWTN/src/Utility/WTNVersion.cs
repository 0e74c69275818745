/*
 * Enum telling WTN apart from WTN2; its members take values 0 and 1.
 */
namespace Daldemex.WTN.Utility
{
	public enum WTNVersion
	{
		WTN,
		WTN2
	}	
}
