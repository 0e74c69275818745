// Stand-in for the Babel.Licensing library (XML licences signed with RSA): it holds no key and checks no signature, so Validate refuses every licence.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Babel.Licensing
{
	public enum LicenseStatus
	{
		Valid,
		Assigned,
		BabelXmlFormatInvalid,
		ResourceNotFound,
		FormatError,
		ExtractKeyFailed,
		HashMismatch,
		ModifiedLicense,
		MissingConfiguration,
		MissingPublicKey,
		MissingSignature,
		RSAModeInvalid,
		TimeRollback,
		LicenseExpired,
		RestrictionExpired,
		NoHardwareMatch,
	}

	public class BabelLicenseException : Exception
	{
		public BabelLicenseException(string message, LicenseStatus status, Exception innerException = null)
			: base(message, innerException)
		{
			Status = status;
		}

		public LicenseStatus Status { get; private set; }
	}

	public class RSASignature
	{
		RSASignature()
		{
		}

		/// <summary>
		/// Keeps nothing: this stand-in verifies no signature.
		/// </summary>
		public static RSASignature FromKeys(string keys)
		{
			return new RSASignature();
		}
	}

	public class LicenseSettings
	{
		public bool CheckSystemTimeRoollback { get; set; }
	}

	public class LicenseContext
	{
		public LicenseSettings Settings { get; } = new LicenseSettings();
	}

	public class XmlLicenseManager
	{
		public RSASignature SignatureProvider { get; set; }

		public LicenseContext CurrentContext { get; } = new LicenseContext();

		/// <summary>
		/// Text that is not XML fails with FormatError; any XML licence fails with MissingPublicKey, since this
		/// stand-in holds no key to check its signature. No licence is ever returned.
		/// </summary>
		public XmlLicense Validate(string licenseContent)
		{
			try
			{
				new XmlDocument().LoadXml(licenseContent);
			}
			catch (Exception ex)
			{
				throw new BabelLicenseException("The licence is not valid XML.", LicenseStatus.FormatError, ex);
			}
			throw new BabelLicenseException("The licence signature cannot be verified: no public key.", LicenseStatus.MissingPublicKey);
		}
	}

	public class XmlLicense
	{
		public string Id { get; set; }
		public Product Product { get; set; }
		public Licensee Licensee { get; set; }
		public bool IsTrial { get; set; }
		public DateTime? IssueDate { get; set; }
		public DateTime? ExpireDate { get; set; }
		public List<Feature> Features { get; } = new List<Feature>();
		public List<Field> Fields { get; } = new List<Field>();
		public List<Restriction> Restrictions { get; } = new List<Restriction>();
	}

	public class Product
	{
		public string Name { get; set; }
	}

	public class Licensee
	{
		public string Name { get; set; }
		public string Company { get; set; }
	}

	public class Feature
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public byte[] Data { get; set; }
		public DateTime? ExpireDate { get; set; }
	}

	public class Field
	{
		public string Name { get; set; }
		public string Value { get; set; }
	}

	public class Restriction
	{
		public string Name { get; set; }
		public DateTime? ExpireDate { get; set; }
	}

	public class TrialRestriction : Restriction
	{
		public int? ExpireDays { get; set; }
		public int? RunCount { get; set; }
		public int? RunCountLeft { get; set; }
		public TimeSpan? RunTime { get; set; }
		public TimeSpan? TimeLeft { get; set; }
	}

	public class HardwareRestriction : Restriction
	{
		public string HardwareKey { get; set; }
	}
}
