/*
 * Builds the fixed-width text lines sent to Gaz and DLine displays and cuts received Gaz lines
 * back into parts. Builders that take a bib and rank keep bib modulo 1000 and rank modulo 100,
 * leave zero blank, and right-align them in three and two columns around a time body.
 * GetGazString, GetGazStringHhMmSs and the two GetGazStringForDLine builders strip separators from
 * the time text and pad or cut it to six characters before inserting their own separators.
 * GetString picks a builder from the DeviceType of this connection's settings, and SetBrightness
 * sends through the inherited SendEncapsulated; every other member is static.
 */
using System;
using System.Linq;
using evdaro.Communication;

namespace evdaro.Display
{
	/// <summary>
	/// Plain data holder; Name and Nation start as empty strings rather than null.
	/// </summary>
	public class BibRankTime
	{
		#region Konstruktoren und Destruktoren

		public BibRankTime(int bib, int rank, string time)
		{
			Bib = bib;
            Rank = rank;
            Time = time;
            Name = "";
            Nation = "";
		}

		#endregion Konstruktoren und Destruktoren

		#region Felder

		public int Bib;
		public int Rank;
		public string Name { get; set; }
		public string Nation { get; set; }
		public string Time = "";

		#endregion Felder
	}

	public class GazDLine : Communication.Communication
	{
		#region Enumerationen

		/// <summary>
		/// Chooses what FromGazStringToDigits cuts out of a received line; evdaro returns the line
		/// unchanged.
		/// </summary>
		public enum Modes
		{
			evdaro,
			Hours_Minutes_Seconds,
			Minutes_Seconds_Fractions,
			Bib_Rank
		}

		#endregion Enumerationen


		#region Konstruktoren und Destruktoren

		public GazDLine(System.ComponentModel.ISynchronizeInvoke synchronizeObject, Communication.CommunicationSettings settings)
			: base(synchronizeObject, settings)
        {
        }

		#endregion Konstruktoren und Destruktoren


		#region Felder

		public GazDLineSettings GazDLineSettings
		{
			get
			{
				return this.Settings as GazDLineSettings;
			}
		}

		#endregion Felder


		#region Methoden

		/// <summary>
		/// Formats free text for the configured device with bib and rank left blank: Gaz uses
		/// GetGazString, DLine uses GetGazStringForDLine, and DLineWithCustomProtocol uses the
		/// comma-interleaved GetDLineString output. Any other DeviceType throws
		/// NotImplementedException.
		/// </summary>
		public string GetString(string str)
		{
			switch ((settings as GazDLineSettings).DeviceType)
			{
				case GazDLineSettings.DeviceTypes.Gaz:
					return GetGazString(str);
				case GazDLineSettings.DeviceTypes.DLine:
					return GetGazStringForDLine(str);
				case GazDLineSettings.DeviceTypes.DLineWithCustomProtocol:
					return GetDLineString(str);
				default:
					throw new NotImplementedException();
			}
		}

		public static string GetGazString(string str)
		{
			return GetGazString(0, 0, str);
		}

		public static string GetGazString(string str, bool isGaz)
		{
			return GetGazString(0, 0, str, isGaz);
		}

		public static string GetGazString(int bib, int rank)
		{
			return GetGazString(bib, rank, "");
		}

		public static string GetGazString(int bib, int rank, bool isGaz)
		{
			return GetGazString(bib, rank, "", isGaz);
		}

		public static string GetGazString(int bib, int rank, string str)
		{
			return GetGazString(bib, rank, str, true);
		}

		/// <summary>
		/// Result is 16 characters: bib(3), 'd', a lead mark, three character pairs with two
		/// separators between them, a space and rank(2). Example: bib 12, rank 3, "1:23.45" and
		/// isGaz true give " 12d/ 1/23.45  3".
		/// </summary>
		public static string GetGazString(int bib, int rank, string str, bool isGaz)
		{
			string sbib = "";
			// Only the last three bib digits fit, so 1234 shows as 234; a negative bib keeps its
			// minus sign because % keeps the sign of the left operand.
			bib = bib % 1000;
			if (bib != 0)
			{
				sbib = bib.ToString();
			}
			sbib = sbib.PadLeft(3);
			string srank = "";
			rank = rank % 100;
			if (rank != 0)
			{
				srank = rank.ToString();
			}
			srank = srank.PadLeft(2);
			// Removing separators first makes "1:23.45" and "12345" give the same characters; the
			// result is padded to " 12345", and longer input keeps its rightmost six characters.
			str = str.Replace(":", "");
			str = str.Replace(".", "");
			str = str.Replace("/", "");
			if (str.Length < 6)
			{
				str = str.PadLeft(6);
			}
			else if (str.Length > 6)
			{
				str = str.Substring(str.Length - 6, 6);
			}
			char[] a = str.ToCharArray();
			// With isGaz false, the lead mark is a space and each later separator appears only
			// once a non-blank character precedes it, so the example above gives " 12d  1/23.45
			// 3" and an empty time leaves every separator blank. With isGaz true '/', '/' and '.'
			// always appear.
			str = sbib + "d" + (isGaz ? "/" : " ") + a[0] + a[1] + (isGaz || a[0] != ' ' || a[1] != ' ' ? "/" : " ") + a[2] + a[3] + (isGaz || a[0] != ' ' || a[1] != ' ' || a[2] != ' ' || a[3] != ' ' || a[4] != ' ' || a[5] != ' ' ? "." : " ") + a[4] + a[5] + " " + srank;
			return str;
		}

		/// <summary>
		/// Builds a 'de' line with no bib or rank, ending in a final mark and two spaces. Example:
		/// "12:34:56" with isGaz false gives "de12/34/56:  "; a separator turns into ':' while all
		/// characters before it are blank, and isGaz true forces '/', '/' and a final '.'.
		/// </summary>
		public static string GetGazStringHhMmSs(string hhmmss, bool isGaz)
		{
			hhmmss = hhmmss.Replace(":", "");
			hhmmss = hhmmss.Replace(".", "");
			hhmmss = hhmmss.Replace("/", "");
			if (hhmmss.Length < 6)
			{
				hhmmss = hhmmss.PadLeft(6);
			}
			else if (hhmmss.Length > 6)
			{
				hhmmss = hhmmss.Substring(hhmmss.Length - 6, 6);
			}
			char[] a = hhmmss.ToCharArray();
			hhmmss = "de" + a[0] + a[1] + (isGaz || a[0] != ' ' || a[1] != ' ' ? "/" : ":") + a[2] + a[3] + (isGaz || a[0] != ' ' || a[1] != ' ' || a[2] != ' ' || a[3] != ' ' ? "/" : ":") + a[4] + a[5] + (isGaz ? "." : ":") + "  ";
			return hhmmss;
		}

		public static string GetGazStringForDLine(int bib, int rank)
		{
            return GetGazStringForDLine(bib, rank, "");
		}

		public static string GetGazStringForDLine(string str)
		{
			return GetGazStringForDLine(0, 0, str);
		}

		/// <param name="mmsszh">Format mm:ss.hh od mm:ss:hh od m:ss.hh od m:ss:hh</param>
        public static string GetGazStringForDLine(int bib, int rank, string mmsszh, string fixedSeperatorSeconds = null)
		{
            // Output is 15 characters: bib(3), 'd', three character pairs, ':' and rank(2). Unlike
            // GetGazString, only a positive bib is printed, so zero and negative bibs stay blank.
            string str = mmsszh;
			var sbib = "";
			bib = bib % 1000;
			if (bib > 0)
			{
				sbib = bib.ToString();
			}
			sbib = sbib.PadLeft(3);
			var srank = "";
			rank = rank % 100;
			if (rank != 0)
			{
				srank = rank.ToString();
			}
			srank = srank.PadLeft(2);
            var str2 = str;
			str = str.Replace(":", "");
			str = str.Replace(".", "");
			str = str.Replace("/", "");
			if (str.Length < 6)
			{
				str = str.PadLeft(6);
			}
			else if (str.Length > 6)
			{
				str = str.Substring(str.Length - 6, 6);
			}
            // Both separators depend on which characters the original text contained, not on where
            // they stood: "1:23.45" contains '.' and ':', giving '.' then '/', so bib 0 and rank 0
            // yield "   d 1.23/45:  ". A non-null fixedSeperatorSeconds replaces only the second
            // separator.
            var sepMinutes = str2.Contains(".") ? "." : ":";
            var sepSeconds = fixedSeperatorSeconds ?? ((str2.Contains("/") || str2.Contains(":")) ? "/" : ":");
			var a = str.ToCharArray();
			str = sbib + "d" + a[0] + a[1] + sepMinutes + a[2] + a[3] + sepSeconds + a[4] + a[5] + ":" + srank;
			return str;
		}

		/// <summary>
		/// Komma statt Doppelpunkt vor Stunden
		/// </summary>
		/// <param name="hhmmss">hh:mm:ss od hh:mm:ss,hhh od h:mm:ss od h:mm:ss,hhh</param>
		public static string GetGazStringForDLineHours(int bib, int rank, string hhmmss)
		{
			// Builds an 'e' line with 'a' before the rank; ',' is stripped here instead of '/'.
			var str = hhmmss;
			var sbib = "";
			bib = bib % 1000;
			if (bib != 0)
			{
				sbib = bib.ToString();
			}
			sbib = sbib.PadLeft(3);
			var srank = "";
			rank = rank % 100;
			if (rank != 0)
			{
				srank = rank.ToString();
			}
			srank = srank.PadLeft(2);
			var str2 = str;
			str = str.Replace(":", "");
			str = str.Replace(".", "");
			str = str.Replace(",", "");
			if (str.Length < 6)
			{
				str = str.PadLeft(6);
			}
			else if (str.Length > 6)
			{
				str = str.Substring(str.Length - 6, 6);
			} 
			// Separators follow the number of colons in the original: two or more give ',' in both
			// places, one gives ':' then ',', none gives ':' twice. Example: "1:02:03" with bib
			// and rank 0 becomes "   e 1,02,03a  ".
			int numColons = str2.Count(c => c == ':');
			var sepHours = numColons > 1 ? "," : ":";
			var sepMinutes = numColons > 0 ? "," : ":";
			var a = str.ToCharArray();
			str = sbib + "e" + a[0] + a[1] + sepHours + a[2] + a[3] + sepMinutes + a[4] + a[5] + "a" + srank;
			return str;
		}

        /// <summary>
        /// Format und Komma wird von außen bestimmt
        /// </summary>
        /// <param name="fullLengthString">Zeichenkette mit genau 12 Zeichen</param>
        public static string GetGazStringForDLineFixed(int bib, int rank, string fullLengthString)
        {
            // The twelve characters go in unchanged between bib plus 'b' and the rank, giving 17
            // characters; any other length throws before anything is built.
            if (fullLengthString.Length != 12)
            {
                throw new ArgumentOutOfRangeException("fullLengthString has to have length of 12");
            }
            var sbib = "";
            bib = bib % 1000;
            if (bib != 0)
            {
                sbib = bib.ToString();
            }
            sbib = sbib.PadLeft(3);
            var srank = "";
            rank = rank % 100;
            if (rank != 0)
            {
                srank = rank.ToString();
            }
            srank = srank.PadLeft(2);
            return sbib + "b" + fullLengthString + srank;
        }

		/// <summary>
		/// Puts one separator slot after every character and right-aligns the result in digits*2-1
		/// columns, 11 for the default of 6. A letter, digit, space or bracket gets a ',' inserted
		/// before it unless the previous character filled the slot itself. Example: "12.34" becomes
		/// "1,2.3,4", padded to "    1,2.3,4"; longer results keep their rightmost 11 characters.
		/// </summary>
		public static string GetDLineString(string str, int digits = 6)
		{
			var maxLength = digits * 2 - 1;
			var a = str.ToCharArray();
			str = "";
			int i = 0;
			bool hasComma = false;
			foreach (char c in a)
			{
				if (i == 0)
				{
					str += c;
				}
				else
				{
					// hasComma is true just after a punctuation character used as the slot, so the
					// next character is appended without another ','.
					if (!hasComma && (char.IsLetterOrDigit(c) || char.IsSeparator(c) || c == '[' || c == ']'))
					{
						str += ",";
						str += c;
						hasComma = false;
					}
					else if (!hasComma)
					{
						str += c;
						hasComma = true;
					}
					else
					{
						str += c;
						hasComma = false;
					}
				}
				i++;
			}
			str = str.PadLeft(maxLength);
			if (str.Length > maxLength)
			{
				str = str.Substring(str.Length - maxLength, maxLength);
			}
			return str;
		}

		/// <summary>
		/// Cuts a received Gaz line by fixed columns: bib at 0-2, the 12-character time at 8-19 and
		/// rank at 20-21, all shifted by one when an address letter leads. A line of the wrong
		/// length or with another address letter gives an empty string.
		/// </summary>
		public static string FromGazStringToDigits(string line, int address, Modes mode)
		{
			var startPos = 0;
			if (mode == Modes.evdaro)
			{
				return line;
			}
			if (address == 0)
			{
				if (line.Length != 22)
				{
					return "";
				}
			}
			else
			{
				if (line.Length != 23)
				{
					return "";
				}
				// Address 1 expects a leading 'A', 2 expects 'B', and so on.
				var adr = ((char)((int)'A' + (address - 1))).ToString();
				if (!line.StartsWith(adr))
				{
					return "";
				}
				startPos = 1;
			}
			
			var tmpBib = line.Substring(startPos, 3);
			var tmpTime = line.Substring(8 + startPos, 12);
			var tmpRank = line.Substring(20 + startPos, 2);
			switch (mode)
			{
				case Modes.Hours_Minutes_Seconds:
					return tmpTime.Substring(0, 8);
				case Modes.Minutes_Seconds_Fractions:
					return tmpTime.Substring(3, 8);
				case Modes.Bib_Rank:
					// Example: bib " 12" and rank " 3" give " 12, 3.00"; a blank rank gives " 12,
					// " without the ".00".
					return tmpBib + "," + tmpRank + (tmpRank.Trim() == "" ? "" : ".00");
				default:
					throw new NotImplementedException();
			}
        }

        public void SetBrightness(int value)
        {
            SendEncapsulated(GetDLineBrightnessString(value));
        }

        /// <summary>
        /// The value is printed with at least two digits: 7 gives ".H07", 150 gives ".H150".
        /// </summary>
        public static string GetDLineBrightnessString(int value)
        {
            var s = ".H" + value.ToString("00");
            return s;
        }


		public static string GetGazOrDLineString(Competition.Time time, Competition.Precision precision)
		{
            return GetGazOrDLineString(0, 0, time, precision);
		}

		/// <summary>
		/// A null time becomes "      0", six spaces and a zero, between bib plus 'd' and the rank;
		/// otherwise Time supplies the text for the given precision.
		/// </summary>
		public static string GetGazOrDLineString(int bib, int rank, Competition.Time time, Competition.Precision precision)
		{
			var str = "";
			if (time != null)
			{
				str += time.ToDaldemexGazTime(precision);
			}
			else
			{
				str += "      0";
			}
			var sbib = "";
			bib = bib % 1000;
			if (bib != 0)
			{
				sbib = bib.ToString();
			}
			sbib = sbib.PadLeft(3);
			var srank = "";
			rank = rank % 100;
			if (rank != 0)
			{
				srank = rank.ToString();
			}
			srank = srank.PadLeft(2);
			str = sbib + "d" + str + srank;
			return str;
		}

        #endregion Methoden
    }
}
