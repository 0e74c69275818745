using System;
using evdaro.Competition;
using Clock = evdaro.Competition.Clock;

namespace evdaro.Communication.Timing.Daldemex
{
    /// <summary>
    /// Comet Memotimer and Comet PEGASOS Stoppuhr/Stopwatch
    /// Die Zielzeit wird mit <CR><LF> Semikola zeichenversetzt ausgegeben
    /// (12 Bytes)
    /// Die Startzeit wird mit <CR><LF> Semikola zeichenversetzt ausgegeben
    ///  Bsp.Startzeit  :  "0002 X 11:52'37"560" <CR><LF> (20 Bytes)
    /// (Semikola gesetzt)
    /// Bemerkung: Die Zeit wird permanent ausgegeben, nicht erst auf Anfrage
    /// </summary>
    public class CometMemotimer
    {

        /// <summary>
        /// Layout: four-digit bib at columns 0-3, or ";" at column 4 when no bib is set, the
        /// channel sign at column 7 and a 12-character time from column 9.
        /// </summary>
        public static bool ParseLine(TimingEvents timing, string line)
        {
            // Z&iacute;elzeit	    :	"0000 %&Uuml;&Uuml;&Uuml; 22'35"646 <CR><LF>"
            if (line.Length < 21) return false;

            int bib; 
            // A semicolon in place of the bib separator means no bib, and it is reported as 0.
            if (line.Substring(4, 1) == ";")
            {
                bib = 0;
            }
            else // bib is set
            {
                if (!int.TryParse(line.Substring(0, 4).Trim(), out bib))
                {
                    return false;
                }
            }

            string channel;
            // Both the ASCII signs and their umlaut forms are accepted, because the same byte can
            // decode either way depending on the port's encoding.
            switch (line.Substring(7, 1))
            {
                case "$":
                case "Ä":
                    channel = "R";
                    break;
                case "&":
                case "Ü":
                    channel = "F";
                    break;
                default:
                    return false;
            }

            timing.OnChannel(new ChannelEventArgs(line, bib)
            {
                Channel = channel,
                Time = new Time(line.Substring(9, 12).Trim(), true),
                ChannelType = ChannelTypes.Regular
            });
            return true;
        }

    }
  
    /// <summary>
    /// Comet Memotimer and Comet PEGASOS Stoppuhr/Stopwatch
    /// Die Zielzeit wird mit <CR><LF> zeichenversetzt ausgegeben
    /// (12 Bytes)
    /// Die Startzeit wird mit <CR><LF> zeichenversetzt ausgegeben
    ///  Bsp.Startzeit  :  "0002 X 11:52'37"560" <CR><LF> (20 Bytes)
    /// Bemerkung: Die Zeit wird permanent ausgegeben, nicht erst auf Anfrage
    /// </summary>
    public class CometStopwatch
    {

        /// <summary>
        /// The stopwatch layout is shifted against the Memotimer: a three-digit bib, the channel
        /// sign at column 3, the marker at column 5 and the time from column 8.
        /// </summary>
        public static bool ParseLine(TimingEvents timing, string line)
        {
            // Z&iacute;elzeit	    :	"0000 %&Uuml;&Uuml;&Uuml; 22'35"646 <CR><LF>"
            if (line.Length < 20) return false;

            int bib;
            if (line.Substring(5, 1) == ";")
            {
                bib = 0;
            }
            else // bib is set
            {
                // Only the first three characters are read as the bib.
                if (!int.TryParse(line.Substring(0, 3).Trim(), out bib))
                {
                    return false;
                }
            }

            string channel = null;
            switch (line.Substring(3, 1))
            {
                case "&":
                case "Ö":
                    channel = "S";
                 break;
                case "$":
                case "ä":
                case "Ä":
                    channel = "Z";
                    break;
                default:
                    return false;
            }

            timing.OnChannel(new ChannelEventArgs(line, bib)
            {
                Channel = channel,
                Time = new Time(line.Substring(8, 12).Trim(), true),
                ChannelType = ChannelTypes.Regular
            });
            return true;
        }

    }
}
