/*
 * Turns an LqiValue into its display name; 0xFF and any byte without a named member both come out
 * as "Undefined".
 */
using System;
using Daldemex.WTN.Utility;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
  public class LQIValue
  {
    public enum LqiValue : byte { None = 0, Poor, Medium, Excellent, Undefined = 0xff };
    
    public static string ToString(LqiValue value)
    {
      switch (value) {
        case LqiValue.None: return "None";
        case LqiValue.Poor: return "Poor";
        case LqiValue.Medium: return "Medium";
        case LqiValue.Excellent: return "Excellent";
        default: return "Undefined";
      }
    }
  }
}
