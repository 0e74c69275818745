using System;
using System.Text;

namespace evdaro.Assorted
{
	/// <summary>
	/// An exception with all its inner exceptions as one text, for messages and logs.
	/// </summary>
	public static class ExceptionExtensions
	{
		/// <summary>
		/// One line "Type: Message" for the exception and for each inner exception down to
		/// <paramref name="maxDepth"/> levels (0: the outer one only), each level indented by one more
		/// <paramref name="indent"/>; with <paramref name="includeStackTrace"/> each level's stack trace follows its
		/// line. Null gives "".
		/// </summary>
		public static string ToCombinedString(this Exception exception, string indent, bool includeStackTrace, int maxDepth)
		{
			var text = new StringBuilder();
			string prefix = "";
			for (long depth = 0; exception != null && depth <= maxDepth; depth++, exception = exception.InnerException)
			{
				if (text.Length > 0)
					text.AppendLine();
				text.Append(prefix).Append(exception.GetType().Name).Append(": ").Append(exception.Message);
				if (includeStackTrace && exception.StackTrace != null)
				{
					foreach (string line in exception.StackTrace.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
						text.AppendLine().Append(prefix).Append(line);
				}
				prefix += indent ?? "";
			}
			return text.ToString();
		}
	}
}
