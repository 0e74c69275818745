using System.Collections.Generic;
using System.Linq;

namespace evdaro.Assorted
{
	/// <summary>
	/// Stepping to the next or previous entry of a list (e.g. the items of a combo box).
	/// </summary>
	public static class CollectionExtensions
	{
		/// <summary>
		/// The item after (<paramref name="next"/>) or before <paramref name="current"/>, compared with Equals, so
		/// boxed numbers and strings match by value. At either end it stays on the end item, or with
		/// <paramref name="wrap"/> goes round to the other end. An item not in the list gives the first item going
		/// forward and the last going back; a null or empty list gives <paramref name="current"/>.
		/// </summary>
		public static object NextOrPreviousPrimitive(this IEnumerable<object> items, object current, bool next, bool wrap)
		{
			List<object> list = items?.ToList();
			if (list == null || list.Count == 0)
				return current;
			int index = list.FindIndex(item => Equals(item, current));
			if (index < 0)
				return next ? list[0] : list[list.Count - 1];
			index += next ? 1 : -1;
			if (index < 0)
				index = wrap ? list.Count - 1 : 0;
			else if (index >= list.Count)
				index = wrap ? 0 : list.Count - 1;
			return list[index];
		}
	}
}
