/*
 * Categories for log entries, with Information as 0 through Exception as 4.
 */
using System;
using System.IO.Compression;
using System.Timers;

namespace evdaro.Logging
{
    public enum LogTypes
    {
        Information,
        Success,
        Warning,
        Error,
        Exception
    }
}
