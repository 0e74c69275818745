/*
 * Lists the outcomes of a license check, ranging from no license file, through parsing errors and
 * expiry, to a valid license.
 */
using evdaro.Licensing;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace evdaro.Licensing.Xml
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly.
    /// </summary>
    enum LicensingStates
    {
        NoLicenseFilePresent,
        LicenseParsingError,
        Trial,
        LicenseExpired,
        RestrictionExpired,
        ValidLicensePresent,
        LicenseForWrongProduct,
        OnlineActivationExpired,
        TimeRollback
    }
}
