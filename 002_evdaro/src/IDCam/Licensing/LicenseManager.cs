/*
 * Validates license text with a signature-checking XML license manager and turns the outcome into
 * a LicensingStates value, then exposes the validated license as properties and display text.
 * Create (from a file path) and FromString (from content) both go through the private constructor
 * and then LoadLicenseFile. The constructor sets up a static signature provider and validator on
 * first use, and every later instance reuses them. The license field stays null unless validation
 * succeeds, so most accessors use null-conditional reads and return null, "" or false. GetFeature
 * and GetFields read license members without a null check, so they need a successfully validated
 * license.
 */
using Babel.Licensing;
using evdaro.Licensing.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IDCam.Licensing
{
    class LicenseManager
    {
        /// <summary>
        /// Null when the instance comes from FromString; LicenseFileName then passes null to
        /// Path.GetFileName, which returns null.
        /// </summary>
        public String LicenseFilePath { get; private set; }

        public String ProductName { get; private set; }

        /// <summary>
        /// Static, so the first constructor call creates it and all later instances share it.
        /// </summary>
        private static RSASignature rsa;
        private static XmlLicenseManager mgr;
        /// <summary>
        /// Null until mgr.Validate returns. A license for another product is still stored here, so
        /// the accessors show its data even though the state is LicenseForWrongProduct.
        /// </summary>
        private XmlLicense license;

        /// <summary>
        /// Set by Create or LoadLicenseFile; read by IsInstalled and by LicenseRestrictionManager
        /// to rank candidates.
        /// </summary>
        public evdaro.Licensing.Xml.LicensingStates Licensingstate { get; internal set; }

        private LicenseManager()
        {
            if (rsa == null)
            {
                rsa = RSASignature.FromKeys("RSA_PUBLIC_KEY_PLACEHOLDER");
            }

            if (mgr == null)
            {
                mgr = new XmlLicenseManager()
                {
                    SignatureProvider = rsa
                };
                // Enables the library's system clock rollback check, so Validate can fail with
                // LicenseStatus.TimeRollback, which LoadLicenseFile maps to its own TimeRollback
                // state.
                mgr.CurrentContext.Settings.CheckSystemTimeRoollback = true;
            }
        }

        /// <summary>
        /// A null or empty path, or a file that does not exist, gives NoLicenseFilePresent without
        /// reading anything. Any exception while reading or loading, including the
        /// ArgumentOutOfRangeException from an unmapped status, becomes LicenseParsingError, so
        /// Create does not throw.
        /// </summary>
        public static LicenseManager Create(String licensefile, string productname)
        {
            LicenseManager res = new LicenseManager() { LicenseFilePath = licensefile, ProductName = productname };

            if ( String.IsNullOrEmpty(licensefile) ||
                ! File.Exists(licensefile))
            {
                res.Licensingstate = evdaro.Licensing.Xml.LicensingStates.NoLicenseFilePresent;
            }
            else
            {
                try
                {
                    string license = File.ReadAllText(licensefile);
                    res.LoadLicenseFile(license);
                }
                catch (Exception)
                {
                    res.Licensingstate = evdaro.Licensing.Xml.LicensingStates.LicenseParsingError;
                }
            }
            return res;
        }

        /// <summary>
        /// Unlike Create, this has no surrounding catch, so the ArgumentOutOfRangeException that
        /// LoadLicenseFile throws for an unmapped Babel status reaches the caller.
        /// </summary>
        internal static LicenseManager FromString(string license, string productname)
        {
            LicenseManager res = new LicenseManager() { LicenseFilePath = null, ProductName = productname };
            res.LoadLicenseFile(license);
            return res;
        }


        /// <summary>
        /// This method loads license contnet and validates it 
        /// </summary>
        private void LoadLicenseFile(string licensecontent)
        {
            try
            {
                // Validate returns the parsed license or throws. The catch blocks below turn each
                // exception into a state.
                this.license = mgr.Validate(licensecontent);
                
                
                // string.Equals(string) is an ordinal, case-sensitive comparison, so the product
                // name in the license must match ProductName exactly.
                if (license.Product.Name != null &&
                    license.Product.Name.Equals(ProductName))
                {
                    Licensingstate = evdaro.Licensing.Xml.LicensingStates.ValidLicensePresent;
                    // Trial replaces ValidLicensePresent, so IsInstalled is false for a trial
                    // license even though it validated.
                    if (license.IsTrial)
                    {
                        Licensingstate = evdaro.Licensing.Xml.LicensingStates.Trial;
                    }
                }
                else
                {
                    Licensingstate = evdaro.Licensing.Xml.LicensingStates.LicenseForWrongProduct;
                }
            }
            catch (FileNotFoundException)
            {
                Licensingstate = evdaro.Licensing.Xml.LicensingStates.NoLicenseFilePresent;
            }
            catch (BabelLicenseException be)
            {
                // A missing file reported inside the library's exception counts as no file
                // present, not as an error.
                if ( be.InnerException is FileNotFoundException)
                {
                    Licensingstate = evdaro.Licensing.Xml.LicensingStates.NoLicenseFilePresent;
                }
                else
                {

                    // Maps the library status onto the program's states. For example, HashMismatch
                    // becomes LicenseParsingError and NoHardwareMatch becomes RestrictionExpired.
                    // LicenseErrorText keeps the exception message only on this path.
                    switch (be.Status)
                    {
                        case LicenseStatus.Assigned:
                        case LicenseStatus.BabelXmlFormatInvalid:
                        case LicenseStatus.ResourceNotFound:
                        case LicenseStatus.FormatError:
                        case LicenseStatus.ExtractKeyFailed:
                        case LicenseStatus.HashMismatch:
                        case LicenseStatus.ModifiedLicense:
                        case LicenseStatus.MissingConfiguration:
                        case LicenseStatus.MissingPublicKey:
                        case LicenseStatus.MissingSignature:
                        case LicenseStatus.RSAModeInvalid:
                            Licensingstate = evdaro.Licensing.Xml.LicensingStates.LicenseParsingError;
                            break;
                        case LicenseStatus.TimeRollback:
                            Licensingstate = evdaro.Licensing.Xml.LicensingStates.TimeRollback;
                            break;
                        case LicenseStatus.LicenseExpired:
                            Licensingstate = evdaro.Licensing.Xml.LicensingStates.LicenseExpired;
                            break;
                        case LicenseStatus.RestrictionExpired:
                        case LicenseStatus.NoHardwareMatch:
                            Licensingstate = evdaro.Licensing.Xml.LicensingStates.RestrictionExpired;
                            break;
                        case LicenseStatus.Valid:
                            Licensingstate = evdaro.Licensing.Xml.LicensingStates.ValidLicensePresent;
                            break;
                        default:
                            // Thrown from inside a catch block, so the catch clauses of the same
                            // try do not handle it.
                            throw new ArgumentOutOfRangeException();
                    }
                    LicenseErrorText = be.Message;
                }
            }
            catch (Exception)
            {
                // Any other failure counts as a parsing error and leaves LicenseErrorText unset.
                Licensingstate = evdaro.Licensing.Xml.LicensingStates.LicenseParsingError;
            }
        }

        /// <summary>
        /// Uses the licensee's name, falls back to the company when the name is null, and gives
        /// null when there is no license.
        /// </summary>
        public string Licensee => license?.Licensee?.Name ?? license?.Licensee?.Company;

        public string LicenseFileName => Path.GetFileName(LicenseFilePath);

        public String LicenseId => license?.Id ?? "";

        public bool HasExpireDate => ParsedExpireDate.HasValue;

        public DateTimeOffset? ParsedIssueDate => license?.IssueDate?.ToLocalTime();

        public DateTimeOffset? ParsedExpireDate => license?.ExpireDate?.ToLocalTime();

        /// <summary>
        /// Expiry minus now, in local time, so the value turns negative once the license has
        /// expired.
        /// </summary>
        public TimeSpan? RemainingDays => HasExpireDate ? ParsedExpireDate.Value.ToLocalTime() - DateTimeOffset.Now : (TimeSpan?)null;

        public string RemainingDaysText
        {
            get
            {
                TimeSpan? ts = RemainingDays;
                if (ts != null)
                {
                    // The "0" format rounds. 2.6 days shows "3 Days", 0.5 days falls through to
                    // "12 Hours", and 30 minutes or any negative span shows "Expired".
                    if (ts.Value.TotalDays >= 1.0)
                    {
                        return $"{ts.Value.TotalDays:0} Days";
                    }
                    else
                    {
                        if (ts.Value.TotalHours >= 1.0)
                        {
                            return $"{ts.Value.TotalHours:0} Hours";
                        }
                        else
                        {
                            return "Expired";
                        } 
                    }
                }
                else
                {
                    return "n/a";
                }
            }
        }

        public bool HasFeatures => license?.Features?.Any() ?? false;

        public bool HasFields => license?.Fields?.Any() ?? false;

        public bool HasRestrictions => license?.Restrictions?.Any() ?? false;

        /// <summary>
        /// Builds a multi-line summary in a fixed order: issue date, licensee, expiry,
        /// restrictions, features and extra fields. Without a license it is a single line with the
        /// current state.
        /// </summary>
        public String LicenseInfo()
        {
            try
            { 
                var fields = new List<String>();

                if (license == null)
                {
                    // No License
                    fields.Add(Strings.NoLicenseState.ExchangeFmt(Licensingstate.ToString()));
                }
                else
                {
                    // License Dates
                    if (ParsedIssueDate.HasValue)
                    {
                        // The "s" format gives a sortable local timestamp such as
                        // 2020-01-31T14:05:00.
                        fields.Add(Strings.IssuedOn.ExchangeFmt(ParsedIssueDate.Value.ToString("s")));
                    }

                    // Addressed To
                    if (license.Licensee != null)
                    {
                        fields.Add(Strings.IssuedTo.ExchangeFmt(license.Licensee.Name, license.Licensee.Company));
                    }

                    // Valid Through
                    if (ParsedExpireDate.HasValue)
                    {
                        fields.Add(Strings.ExpiresOn.ExchangeFmt(ParsedExpireDate.Value.ToString("s")));
                    }
                    else
                    {
                        // With no expire date, a fixed message from the localized strings takes
                        // its place.
                        fields.Add(Strings.ExpiresOnRestart);
                    }




                    // Restrictions on License
                    if ( !HasRestrictions)
                    {
                        fields.Add(Strings.NoRestrictions);
                    }
                    else
                    {
                        fields.Add(Strings.RestrictionsHeader);
                        // Trial and hardware restrictions list their detail lines, and any other
                        // type prints only its expire date.
                        foreach (Babel.Licensing.Restriction restiction in license.Restrictions)
                        {
                            if (restiction is TrialRestriction tr)
                            {
                                fields.Add($" - Trial:");
                                if (restiction.ExpireDate.HasValue)
                                {
                                    fields.Add($"    - Expire date: {restiction.ExpireDate}");
                                }
                                if (tr.ExpireDays.HasValue)
                                {
                                    fields.Add($"    - Expire days: {tr.ExpireDays}");
                                }
                                if (tr.RunCount.HasValue)
                                {
                                    // Shows the remaining runs before the total, as in "3 of 10".
                                    fields.Add($"    - Run count: {tr.RunCountLeft} of {tr.RunCount}");
                                }
                                if (tr.RunTime.HasValue)
                                {
                                    // ToStringX prints the spans in the d/h/m/s/ms style of
                                    // TimeSpanExtension; a null nullable span prints "-none-".
                                    fields.Add($"    - Run time: {tr.TimeLeft.ToStringX()} of {tr.RunTime.ToStringX()}");
                                }
                            }
                            else if (restiction is HardwareRestriction hare)
                            {
                                fields.Add($" - Locked to hardware:");
                                if (restiction.ExpireDate.HasValue)
                                {
                                    fields.Add($"    - Expire date: {restiction.ExpireDate}");
                                }
                                if (restiction.ExpireDate.HasValue)
                                {
                                    fields.Add($"    - Hardware Key: {hare.HardwareKey}");
                                }
                            }
                            else
                            {
                                fields.Add($"   - Unkown type restriction: {restiction.ExpireDate}");
                            }
                        }
                    }
                    
                    
                    

                    if (HasFeatures)
                    {
                        fields.Add(Strings.FeaturesHeader);
                        foreach (Babel.Licensing.Feature fe in license.Features)
                        {
                            // The expiry suffix appears only when the feature has an expire date.
                            fields.Add($"  - {fe.Name} " + ((fe.ExpireDate.HasValue) ? $"(does expire {fe.ExpireDate.Value})" : ""));
                        }
                    }
                    else
                    {
                        fields.Add(Strings.NoFeatures);
                    }

                    if (HasFields)
                    {
                        fields.Add(Strings.ExtraInfoHeader);
                        foreach (Babel.Licensing.Field fe in license.Fields)
                        {
                            fields.Add($"  - {fe.Name} (value = {fe.Value})");
                        }
                    }
                    else
                    {
                        fields.Add(Strings.NoExtraInfo);
                    }
                }


                // The lines are joined with "\n", so the result always uses LF line breaks
                // whatever the platform.
                return String.Join("\n", fields);

                
            }
            catch (BabelLicenseException ble)
            {
                if (ble.InnerException is FileNotFoundException )
                {
                    return Strings.NoLicenseInstalled;
                }
                return Strings.LicenseLoadError.ExchangeFmt(ble.Message, ble.Status.ToString());
            }
        }

        /// <summary>
        /// Matches the name without regard to case under the current culture and uses the first
        /// match; the result is null when nothing matches. Name echoes the queried spelling, not
        /// the stored one. Empty or missing Data becomes null, and any other data is decoded as
        /// UTF-8. IsExpired compares the local time now with the feature's expire date.
        /// </summary>
        public LicenseFeatureInfo GetFeature(string fn)
        {
            Feature f = license.Features.FirstOrDefault(r => r.Name.Equals(fn, StringComparison.CurrentCultureIgnoreCase));
            if (f == null)
            {
                return null;
            }
            return new LicenseFeatureInfo()
            {
                Name = fn,
                Data = f.Data != null && f.Data.Length != 0 ? Encoding.UTF8.GetString(f.Data) : null,
                Description = f.Description,
                ExpireDate = f.ExpireDate,
                IsExpired = f.ExpireDate.HasValue && DateTime.Now > f.ExpireDate.Value
            };
        }

        public LicenseFieldInfo GetField(string fn)
        {
            // Returns null when no license is loaded or no field matches; the Name in the result
            // is the queried spelling.
            Field f = license?.Fields.FirstOrDefault(r => r.Name.Equals(fn, StringComparison.CurrentCultureIgnoreCase));
            if (f == null)
            {
                return null;
            }
            return new LicenseFieldInfo() { Name = fn, Value = f.Value };
        }

        /// <summary>
        /// Returns every field with a matching name, so repeated field names yield several entries,
        /// each named with the queried spelling.
        /// </summary>
        public List<LicenseFieldInfo> GetFields(string fn)
        {
            return license.Fields.Where(r => r.Name.Equals(fn, StringComparison.CurrentCultureIgnoreCase)).Select(r => new LicenseFieldInfo() { Name = fn, Value = r.Value }).ToList();
        }

        /// <summary>
        /// Comma-joined feature names, each with a validity suffix when it expires; "" without
        /// features.
        /// </summary>
        public string RegName
        {
            get
            {
                if (HasFeatures)
                {
                    List<String> reg = new List<string>();
                    foreach (Babel.Licensing.Feature a in license.Features)
                    {
                        reg.Add($"{a.Name}" + (a.ExpireDate.HasValue ? $" (valid through {a.ExpireDate.Value})" : ""));
                    }
                    return String.Join(", ", reg);
                }
                return "";
            }
        }

        /// <summary>
        /// Comma-joined "name = value" pairs of all license fields; "" when there are none.
        /// </summary>
        public string KundenName
        {
            get
            {
                var cust = license?.Fields;
                if (cust != null)
                {
                    if (cust.Any())
                    {
                        List<String> regdl = new List<string>();
                        foreach (var a in cust)
                        {
                            regdl.Add($"{a.Name} = {a.Value}");
                        }

                        return String.Join(", ", regdl);
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Each restriction gives "name, key" for hardware restrictions and "name, " otherwise;
        /// "n.a." when there are no restrictions.
        /// </summary>
        public string LockedToMachine
        {
            get
            {
                if (HasRestrictions)
                {
                    List<String> reg = new List<string>();
                    foreach (Babel.Licensing.Restriction a in license.Restrictions)
                    {
                        if ( a is HardwareRestriction hr)
                        {
                            reg.Add($"{a.Name}, {hr.HardwareKey}");
                        }
                        else
                        {
                            reg.Add($"{a.Name}, ");
                        }
                    }
                    return String.Join(", ", reg);
                }

                return "n.a.";
            }
        }

        /// <summary>
        /// Only ValidLicensePresent counts; Trial and every error state are false.
        /// </summary>
        public bool IsInstalled => Licensingstate == evdaro.Licensing.Xml.LicensingStates.ValidLicensePresent;

        /// <summary>
        /// Written by LoadLicenseFile only when a library exception's status was mapped.
        /// </summary>
        public string LicenseErrorText { get; set; }
    }
}
