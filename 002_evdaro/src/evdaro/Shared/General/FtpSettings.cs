using System;

namespace evdaro.Shared.General
{
    /// <summary>
    /// The FTP server an upload goes to; named by the FTP upload delegates and FtpInformation.
    /// </summary>
    [Serializable]
    public class FtpSettings
    {
    }
}
