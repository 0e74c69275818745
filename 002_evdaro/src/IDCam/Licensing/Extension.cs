/*
 * Formats a string with the given arguments, and returns the format text wrapped in "<!" and "!>"
 * instead of throwing when formatting fails.
 */
using Babel.Licensing;
using System;

namespace IDCam.Licensing
{
    static class Extension
    {
        public static String ExchangeFmt(this String arg, params object[] stuff)
        {
            try
            {
                return String.Format(arg, stuff);
            }
            catch (Exception)
            {
                return "<!" + arg + "!>";
            }
        }
    }
}
