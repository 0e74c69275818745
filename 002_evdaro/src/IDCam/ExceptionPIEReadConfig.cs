/*
 * Empty exception type that adds nothing to Exception, so callers can catch it by type.
 */
using System;

namespace IDCam
{
    class ExceptionPIEReadConfig : Exception
    {
    }
}
