/*
 * Defines callbacks for a database command's outcome: success gives its duration, failure the
 * exception.
 */
using System;
using evdaro.Logging;

using evdaro.Shared.General;

namespace evdaro.Database
{
    public delegate void DBCommandSuccessEventHandler(string host, string command, TimeSpan time);
    public delegate void DBCommandExceptionEventHandler(string host, string command, Exception ex);
}
