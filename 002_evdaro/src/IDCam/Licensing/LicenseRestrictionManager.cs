/*
 * Finds license files across a set of folders and file names, validates each through
 * LicenseManager.Create, and chooses one as the active License. A valid license is preferred, then
 * a trial, then whatever came first. Check fills Licenses, chooses License and sets
 * Licensingstate. Call it before GetFields, which enumerates Licenses and needs the list to exist.
 * The other members forward to the chosen license, while GetFields gathers fields from every
 * installed license.
 */
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System;

namespace IDCam.Licensing
{

    /// <summary>
    /// Manages a set of LicenseManagers and an overview above this
    /// </summary>
    class LicenseRestrictionManager
    {
        /// <summary>
        /// The product name each candidate license must carry; passed on to LicenseManager.Create.
        /// </summary>
        private string productNameInLicense;

        private string[] licenseDirs;
        private string[] licenseFiles;

        public LicenseManager License { get; set; }

        public evdaro.Licensing.Xml.LicensingStates Licensingstate { get; private set; }


        public LicenseRestrictionManager(string productname, string[] dirs = null, string[] files = null)
        {
            productNameInLicense = productname;
            // By default one folder, the executable's, and one name, the product name. A name with
            // no extension is searched by pattern in Check.
            licenseDirs = dirs ?? new string[] { ExePath() };
            licenseFiles = files ?? new string[] { productname };
        }

        /// <summary>
        /// Gets the folder of the running executable.
        /// </summary>
        /// <returns></returns>
        public static string ExePath()
        {
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        }

        /// <summary>
        /// Returns and stores the overall state. An exception from directory searching, such as a
        /// missing folder, ends up as LicenseParsingError through the last catch.
        /// </summary>
        public evdaro.Licensing.Xml.LicensingStates Check()
        {
            try
            {
                Licenses = new List<LicenseManager>();
                foreach (string postfix in licenseDirs)
                {
                    foreach (string filetype in licenseFiles)
                    {
                        // A name with an extension is treated as one file, used as is when rooted
                        // and otherwise inside the folder. It is added even when the file is
                        // missing, unlike search results.
                        if (Path.HasExtension(filetype))
                        {
                            string licfilepath = Path.IsPathRooted(filetype) ? filetype : Path.Combine(postfix, filetype);
                            LicenseManager licman = CheckFile(licfilepath);
                            if (licman != null)
                            {
                                Licenses.Add(licman);
                            }
                        }
                        else
                        {
                            // The search pattern is the name, then "*.", then each entry. For the
                            // name "IDCam" and "*.lic" that is "IDCam*.*.lic".
                            foreach (String searchext in new string[] { "*.license", "*.lic", "*.xml" })
                            {
                                String [] files = Directory.GetFiles(postfix, filetype + "*." + searchext);
                                foreach (String capath in files)
                                {
                                    string licfilepath = Path.Combine(postfix, capath);
                                    LicenseManager licman = CheckFile(licfilepath);
                                    // A search hit that reports NoLicenseFilePresent is dropped.
                                    if (licman != null && licman.Licensingstate != evdaro.Licensing.Xml.LicensingStates.NoLicenseFilePresent)
                                    {
                                        Licenses.Add(licman);
                                    }
                                }
                            }
                        }

                    }
                }
                // Priority: the first ValidLicensePresent in search order, else the first Trial,
                // else the first candidate of any state.
                License = Licenses.FirstOrDefault(t => t.Licensingstate == evdaro.Licensing.Xml.LicensingStates.ValidLicensePresent)
                    ?? Licenses.FirstOrDefault(t => t.Licensingstate == evdaro.Licensing.Xml.LicensingStates.Trial)
                    ?? Licenses.FirstOrDefault();
                if (License != null)
                {
                    Licensingstate = License.Licensingstate;
                }
                else
                {
                    Licensingstate = evdaro.Licensing.Xml.LicensingStates.NoLicenseFilePresent;
                }
            }
            catch (FileNotFoundException)
            {
                Licensingstate = evdaro.Licensing.Xml.LicensingStates.NoLicenseFilePresent;
            }
            catch (Babel.Licensing.BabelLicenseException be)
            {
                // A missing file reported inside the exception leaves Licensingstate unchanged.
                if (!(be.InnerException is FileNotFoundException))
                {
                    switch (be.Status)
                    {
                        case Babel.Licensing.LicenseStatus.Assigned:
                        case Babel.Licensing.LicenseStatus.BabelXmlFormatInvalid:
                        case Babel.Licensing.LicenseStatus.ResourceNotFound:
                        case Babel.Licensing.LicenseStatus.FormatError:
                        case Babel.Licensing.LicenseStatus.ExtractKeyFailed:
                        case Babel.Licensing.LicenseStatus.HashMismatch:
                        case Babel.Licensing.LicenseStatus.ModifiedLicense:
                        case Babel.Licensing.LicenseStatus.MissingConfiguration:
                        case Babel.Licensing.LicenseStatus.MissingPublicKey:
                        case Babel.Licensing.LicenseStatus.MissingSignature:
                        case Babel.Licensing.LicenseStatus.RSAModeInvalid:
                            Licensingstate = evdaro.Licensing.Xml.LicensingStates.LicenseParsingError;
                            break;
                        // Here a clock rollback counts as an expired license, whereas
                        // LoadLicenseFile keeps a separate TimeRollback state.
                        case Babel.Licensing.LicenseStatus.TimeRollback:
                        case Babel.Licensing.LicenseStatus.LicenseExpired:
                            Licensingstate = evdaro.Licensing.Xml.LicensingStates.LicenseExpired;
                            break;
                        case Babel.Licensing.LicenseStatus.RestrictionExpired:
                        case Babel.Licensing.LicenseStatus.NoHardwareMatch:
                            Licensingstate = evdaro.Licensing.Xml.LicensingStates.RestrictionExpired;
                            break;
                        case Babel.Licensing.LicenseStatus.Valid:
                            Licensingstate = evdaro.Licensing.Xml.LicensingStates.ValidLicensePresent;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

            }
            catch (Exception)
            {
                Licensingstate = evdaro.Licensing.Xml.LicensingStates.LicenseParsingError;
            }
            // True when any candidate was kept, including ones that failed validation, so it does
            // not mean a usable license exists.
            HasAnyLicense = Licenses.Any();
            return Licensingstate;
        }

        private LicenseManager CheckFile(string licfilepath)
        {
            return LicenseManager.Create(licfilepath, productNameInLicense);
        }

        /// <summary>
        /// These accessors return "" when no license was chosen.
        /// </summary>
        public string Licensee => License?.Licensee ?? "";

        public string LicenseId => License?.LicenseId ?? "";

        public string LicenseFile => License?.LicenseFilePath ?? "";

        public List<LicenseManager> Licenses { get; set; }

        public bool HasAnyLicense { get; private set; }

        public string LicenseInfo()
        {
            // Null when Check found no license.
            return License?.LicenseInfo();
        }

        public LicenseFeatureInfo GetFeature(string fn)
        {
            return License?.GetFeature(fn);
        }

        public LicenseFieldInfo GetField(string fieldname)
        {
            return License?.GetField(fieldname);
        }

        public List<LicenseFieldInfo> GetFields(string fieldname)
        {
            List<LicenseFieldInfo> fl = new List<LicenseFieldInfo>();
            // Only ValidLicensePresent licenses contribute, in search order, so trial licenses are
            // left out.
            foreach (var licman in Licenses.Where(t => t.IsInstalled))
            {
                var fields = licman.GetFields(fieldname);
                if (fields.Any())
                {
                    fl.AddRange(fields);
                }
            }
            return fl;
        }
    }
}
