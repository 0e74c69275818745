using System;
using System.Globalization;
using System.Runtime.InteropServices;
using evdaro.Communication.Timing;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Daldemex
{
    /// <summary>
    /// Ausgabe am MT1:
    /// ------------------
    /// 
    /// Im MT1 wurde die Möglichkeit der Protokollierung der gespeicherten Zwischenzeiten
    /// geschaffen (siehe auch Funktion P7). Die Zwischenzeiten werden alle im Sekundentakt ausgegeben.
    /// 
    /// Startzeit:
    /// x    0000 3733 P11:34:49.4432    Startzeit (3733, 11:34:49.4432) von Startkanal gespe\rt.
    /// 
    /// Memory-Ausgabe:
    /// x    0218 M   0:07:890           Gespeicherte Zeiten jeden Kanals, hier Kanal 2.
    /// 
    /// Zeit einer Retransmission:
    /// x    0316 m   0:07:850           Retransmission-Zeit jeden Kanals, hier Kanal 3.
    /// 
    /// Zeit gleich Null war gmessen:
    /// x    0001 a   0:00:000           War eine Zeit gleich 0 gemessen, würde hier gezeigt
    /// 
    /// Gelöschte (verworfene) Zwischenzeit:
    /// x    0207 %Kanal 1  *82:94012    Zwischenzeit gelöscht, Kanal-Nr 1.
    /// 
    /// Gelöschte (verworfene) Totzeit:
    /// x    1007 %tot-Kanal 1  *82:94012    Zwischenzeit gelöscht, Kanal-Nr 1.
    /// 
    /// Gelöschte (verworfene) Zeiten werden zukünftig mit dem normalen Message-Code
    /// ausgegeben, gefolgt vom Dreieckszeichen "%", und danach von der Message "Kanal",
    /// gefolgt vom Kanalbuchstabe und der Kanalnummer sowie von der gelöschten Zeit.
    /// Zeiten, die wegen der Totzeit verworfen werden, werden anders gekennzeich net
    /// als Zeiten, die verworfen werden, weil kein Wagen am letzten Schaltkontakt war.
    /// Bei gelöschten Totzeiten wird nach dem "%" noch der
    /// Text-Parameter "tot-" ausgegeben.
    /// Um in einer Auswerteanlage bei den Parameter-Buchstaben von einem Anfang-
    /// Text-Parameter-Block in einen anderen Anfang-Text-Parameter-Block zu kommen,
    /// muß man nach einem End-Text-Parameter-Block-Zeichen ETB () einen
    /// Space-Buchstaben suchen. Das Zeichen , das den nächsten Anfang-Text-
    /// Parameter-Block kennzeichnet, kann direkt nach dem ETB folgen.
    /// Beispiel:    Zeichen am Zielkan
    /// Zeichen für ungültigen Bauchnabel (zu kleiner Versprung) 
    /// alle anderen Kanäle sind zu spät am letzten Kontakt gedrückt worden
    /// Zeichen Messerleitung war unterbrochen
    /// 
    /// Gleichzeitig gedrückte Kanäle (z.B. Bodenfehler)
    /// 
    /// 
    /// Zeit in umgekehrter Wagen-Laufrichtung (m/sec):
    /// 
    /// x    P1111;520795      30.00 
    /// 
    /// Die Zahl im Parameter-Block stellt die Wagengeschwindigkeit in Zentimeter-Sekunden dar. Die Geschwindigkeitszahlenwerte, welche in umgekehrter Wagen-Laufrichtung mitkommen, enthalten ein zusätzliches
    /// Minus-Zeichen. Bei den Geschwindigkeiten, die in umgekehrter Richtung protokolliert werden, kann man oft sehr verschiedene (oder auch sehr hohe) Werte vorfinden. Dies tritt z.B. bei der Wiederholung der
    /// Geschwindigkeitsausgabe auf.
    /// 
    /// 
    /// Acht Laufbahn-Zeiten machende Zeitmessung
    /// 
    /// In den MT1 kann zusätzlich eine 8-Lane-Karte eingebaut werden. Damit wird eine Zeitmessung in 8 Laufbahnen gemacht. Die gemessenen Laufbahnzeiten kann man sich für Chronographen und Zeitmessanlagen auf
    /// der seriellen Schnittstelle erzeugen lassen. Mit dem Befehl P72+ wird der 8 Lane Modus angeschaltet.
    /// 
    /// Im 8 Laufbahn-Meß-Modus bzw im 16 Laufbahn-Meß-Modus erhält man neben den normalen Protokoll-Ausgaben zusätzlich Laufbahn-Zeiten, wenn
    /// vom angeschalteten Kanal eine oder mehrere seiner Bahnen einen Schaltkontakt oder mehrere nacheinander bzw. 
    /// von den beiden angeschalteten Kanälen eine oder mehrere seiner 8 Bahnen einen Schaltkontakt oder mehrere nacheinander ausgelöst hat.
    /// Die gesteckten Laufbahns-Zeiten erhält man beim 8-Lane-Meßmodus im zyklischen Zeitmessungs-
    /// Protokoll mit R-Buchstaben in jeder Sekunde ausgegeben.
    /// Eine Laufbahns-Zeit wird wie im Beispiel gezeigt ausgegeben.
    /// 
    /// x    0001 m03 14'35"639
    /// 
    /// Das Beispiel sagt aus, dass im Kanal 1 
    /// in Bahn 3 
    /// der Wagen eine Zeit von 14 Minuten 35 Sekunden und 639 Tausendstel Sekunden gemacht hat.
    /// 
    /// Am Ende des zyklischen Zeitmess-Protokolls folgt ein End-Text-Parameter-Block-Code .
    /// Bei den Kanälen wird dabei immer von 1 bis n durchgezählt, so wie es für das zyklische Protokoll Vorschrift ist. Die 8 Laufbahnen
    /// werden in 16 Laufbahnen herumgerechnet.
    /// 
    /// Im 16-Laufbahn Modus sind die 16 Laufbahnen als 8 Bahnen schön geordnet in der gleichen Reihenfolge , wie sie hier im
    /// Modus mit 8 Laufbahnen erscheinen:
    /// 
    /// bei beiden angeschalteten Messkanälen:
    /// 
    /// Kanal Nr.:        1                  2
    /// Bahn Nr.:      1,2,3,4,5,6,7,8    9,10,11,12,13,14,15,16
    /// 
    /// 
    /// Im UP- / DOWN-Modus sind 
    /// beim 8-L.-Meßmodus die UP-Bahn-Zeiten einer Seite an der oben beschriebenen Stelle der Reihe-
    /// nolge zu finden. Die zugehörigen DOWN-Bahnen beginnen ab Bahn-Nr.9 bzw. ab Bahn-Nr. 17.
    /// 
    /// Die Seitenzugehörigkeit in einem Detektoren-Paar wird im MT1-Zeitmeß-Protokoll mit dem
    /// L (links) / R (rechts) Buchstaben am Ende des Namens des betreffenden Kanals angezeigt.
    /// (Z.B. heißt im UP- / DOWN-Modus der Endlauf-Kanal-Name "EndlaufL" || "EndlaufR").
    /// </summary>
    public class Mt1
    {
        /// <summary>
        /// The query command and the prefix its answer is expected to start with.
        /// </summary>
        public const string QueryDeviceNrCommand = "DEVNR?";
        public const string QueryDeviceNrResponse = "DEVNR";

        public static bool ParseLine(TimingEvents timing, string line)
        {
            // Every space is removed first, so every offset below counts only the non-space
            // characters.
            line = line.Replace(" ", "");
            if (line.Length < 2) return false;
            // The second length test makes the first one redundant; five characters are needed for
            // the bib field at 1-4.
            if (line.Length < 5) return false;
            int bib;
            // A non-numeric bib field is not an error; it becomes bib 0.
            if (!int.TryParse(line.Substring(1, 4), out bib))
            {
                bib = 0;
            }

            if (line.Substring(0, 1) == "Z")
            {
                if (line.Length > 5)
                {
                    // The character after the bib picks the course for a finish; any other
                    // character gives a finish with no course.
                    switch (line.Substring(5, 1))
                    {
                        case "I":
                            timing.OnBibCourseSelected(bib, Courses.Red, StageTypes.Finish);
                            break;
                        case "Ä":
                            timing.OnBibCourseSelected(bib, Courses.Blue, StageTypes.Finish);
                            break;
                        case "a":
                            timing.OnBibCourseSelected(bib, Courses.Left, StageTypes.Finish);
                            break;
                        default:
                            timing.OnBibStaged(bib, StageTypes.Finish);
                            break;
                    }
                }
                else
                    timing.OnBibStaged(bib, StageTypes.Finish);
                return true;
            }
            if (line.Substring(0, 1) == "S")
            {
                timing.OnBibStaged(bib, StageTypes.Start);
                return true;
            }
            // Memory and blocked records do not carry a valid bib, so it is forced to 0.
            if (line.Substring(0, 1) == "%" || line.Substring(0, 1) == "Ä")
            {
                bib = 0;
            }
            // Column 6 is read unchecked, so a line of five or six characters throws here.
            if (line.Substring(6, 1).ToLower() == "n" && !line.Substring(6).StartsWith("nB", StringComparison.Ordinal) && !line.Substring(6).StartsWith("nb", StringComparison.Ordinal))
            {
                evdaro.Communication.Timing.ChannelTypes type = ChannelTypes.Regular;
                switch (line.Substring(0, 1))
                {
                    case "$":
                        type = ChannelTypes.Regular;
                        break;
                    case "%":
                        type = ChannelTypes.Memory;
                        break;
                    case "?":
                        type = ChannelTypes.Manually;
                        break;
                    case "n":
                    case "a":
                        type = ChannelTypes.Deleted;
                        break;
                    case "N":
                    case "M":
                        type = ChannelTypes.Duplicated;
                        break;
                    case "Ä":
                        type = ChannelTypes.Blocked;
                        break;
                }
                timing.OnChannel(new ChannelEventArgs(line, bib)
                    {
                        Channel = line.Substring(6, 2),
                        Time = new Time(line.Substring(10, 13), true),
                        ChannelType = type
                    });
                // Channel records raise their event but still return false.
                return false;
            }

            if (line.Substring(0, 1) == "M")
            {
                // The unit text at columns 6-8 marks a speed line; a speed that does not parse is
                // sent as 0.
                if (line.Substring(6, 3) == "m/s" || line.Substring(6, 3) == "km/" || line.Substring(6, 3) == "kmh")
                {
                    SpeedEventArgs args = new SpeedEventArgs(bib, line.Substring(6, 3));
                    decimal speed;
                    speed = 0;
                    // The comma is replaced with a dot because TryParse here uses the invariant
                    // culture.
                    decimal.TryParse(line.Substring(13, 8).Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out speed);
                    args.Speed = speed;
                    timing.OnSpeed(args);
                }
            }

            if (line.Substring(0, 1) == "M" || line.Substring(0, 1) == "?")
            {
                // The four characters after the bib name the channel, and each group is routed to
                // its own event.
                string kanal = line.Substring(5, 4);
                switch (kanal)
                {
                    case "0HJC":
                    case "1HIC":
                    case "I0JC":
                    case "I0KC":
                    case "I1JC":
                    case "I1KC":
                    case "I5YC":
                        timing.OnBibFinished(bib, new Time(line.Substring(10, 12), false));
                        return true;
                    case "HHDC":
                    case "HIHC":
                    case "HI0Z":
                        timing.OnX1(bib, new Time(line.Substring(10, 12), false));
                        return true;
                    case "I5ZC":
                        timing.OnSonderKanal2(bib, new Time(line.Substring(10, 12), false));
                        return true;
                    case "HI1Z":
                        timing.OnH2(bib, new Time(line.Substring(10, 12), false));
                        return true;
                    case "I0HC":
                    case "I1HC":
                        timing.OnXn(bib, new Time(line.Substring(10, 12), false));
                        return true;
                }
            }

            if (line.Substring(6, 2) == "nB" || line.Substring(6, 2) == "nb")
            {
                // The bib is read again because the memory prefix above may have forced it to 0.
                if (int.TryParse(line.Substring(1, 4), out bib))
                {
                    timing.OnManually(bib, new Time(line.Substring(10, 11), false));
                    return true;
                }
            }

            return false;
        }
    }
}
