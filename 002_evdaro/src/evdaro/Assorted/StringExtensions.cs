using System.Globalization;
using System.Text;

namespace evdaro.Assorted
{
	/// <summary>
	/// Fixed-width fitting of texts for device and scoreboard protocols, and bib parsing.
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// Where a text sits in its fixed-width field.
		/// </summary>
		public enum enumAlignment
		{
			/// <summary>Text at the start; padding and cutting at the end.</summary>
			Left,
			/// <summary>Text at the end; padding and cutting at the start.</summary>
			Right
		}

		/// <summary>
		/// Fits the text to exactly <paramref name="length"/> characters: a longer text is cut on the side away from
		/// the alignment, a shorter one is filled there with <paramref name="pad"/> repeated (a space when pad is
		/// empty). For example "12".Trim(4, Right, "0") gives "0012", "12345".Trim(4, Right, "0") gives "2345" and
		/// "12".Trim(4) gives "  12" (numbers in protocol fields sit right by default).
		/// With <paramref name="culture"/> a character plus its combining marks counts as one, as a reader sees it;
		/// without it every UTF-16 char counts. A null text counts as empty.
		/// </summary>
		public static string Trim(this string text, int length, enumAlignment alignment = enumAlignment.Right, string pad = " ", bool culture = true)
		{
			if (length <= 0)
				return "";
			if (string.IsNullOrEmpty(pad))
				pad = " ";
			string[] elements = Split(text ?? "", culture);

			var result = new StringBuilder();
			if (elements.Length >= length)
			{
				int start = alignment == enumAlignment.Left ? 0 : elements.Length - length;
				for (int i = start; i < start + length; i++)
					result.Append(elements[i]);
				return result.ToString();
			}

			string[] padElements = Split(pad, culture);
			var filling = new StringBuilder();
			for (int i = 0; i < length - elements.Length; i++)
				filling.Append(padElements[i % padElements.Length]);
			string joined = string.Concat(elements);
			return alignment == enumAlignment.Left ? joined + filling : filling + joined;
		}

		/// <summary>
		/// Same as string.IsNullOrEmpty, also callable on the text: text.IsNullOrEmpty().
		/// </summary>
		public static bool IsNullOrEmpty(this string text)
		{
			return string.IsNullOrEmpty(text);
		}

		/// <summary>
		/// Reads the number in a start number or numeric field: the first run of digits, so " 12" and "A12" give 12.
		/// A text without digits, null, or a number too large for an int gives 0.
		/// </summary>
		public static int ToBib(this string text)
		{
			if (text == null)
				return 0;
			int start = 0;
			while (start < text.Length && (text[start] < '0' || text[start] > '9'))
				start++;
			int end = start;
			while (end < text.Length && text[end] >= '0' && text[end] <= '9')
				end++;
			int bib;
			return int.TryParse(text.Substring(start, end - start), NumberStyles.None, CultureInfo.InvariantCulture, out bib) ? bib : 0;
		}

		static string[] Split(string text, bool culture)
		{
			if (!culture)
			{
				var chars = new string[text.Length];
				for (int i = 0; i < text.Length; i++)
					chars[i] = text[i].ToString();
				return chars;
			}
			var elements = new string[new StringInfo(text).LengthInTextElements];
			TextElementEnumerator e = StringInfo.GetTextElementEnumerator(text);
			for (int i = 0; e.MoveNext(); i++)
				elements[i] = e.GetTextElement();
			return elements;
		}
	}
}
