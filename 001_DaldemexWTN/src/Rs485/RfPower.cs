/*
 * Maps a raw byte, read as RFPower, to the name of its power level; any byte outside the four
 * named levels reads as "PowerLow".
 */
using System;
using Daldemex.WTN.Utility;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
  public class RfPower
  {
    public static string ToString(byte data)
    {
      switch ((RFPower)data)
      {
        case RFPower.Power10mW: return "Power10mW";
        case RFPower.Power25mW: return "Power25mW";
        case RFPower.Power50mW: return "Power50mW";
        case RFPower.Power100mW: return "Power100mW";
        default: return "PowerLow";
      }
    }
  }
}
