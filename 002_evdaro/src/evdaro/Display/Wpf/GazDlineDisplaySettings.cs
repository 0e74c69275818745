using System;
using System.Linq;

namespace evdaro.Display.Wpf
{
    /// <summary>
    /// How an emulated GAZ or D-Line display picks its text out of a received protocol line.
    /// </summary>
    [Serializable]
    public class GazDlineDisplaySettings
    {
        public enum Modes
        {
            evdaro,
            MinutesSecondsFractions,
            MinutesSecondsFractions_BibRank,
            HoursMinutesSeconds_BibRank,
            Text
        }

        public enum Types
        {
            Gaz,
            Dline
        }

        /// <summary>
        /// "" for a display without an address, else 1..9 or A..I.
        /// </summary>
        public string Address { get; set; } = "";

        /// <summary>
        /// For each shown character the 1-based position in the line (after the address), 0 for a blank. By default
        /// the 22 characters of an unaddressed GAZ line.
        /// </summary>
        public int[] ByteMapping { get; set; } = Enumerable.Range(1, 22).ToArray();

        public Modes Mode { get; set; }

        public Types Type { get; set; }
    }
}
