using System;

namespace IDCam.Licensing
{
	/// <summary>
	/// A feature of a licence, as LicenseManager.GetFeature reports it.
	/// </summary>
	class LicenseFeatureInfo
	{
		public string Name { get; set; }
		public string Data { get; set; }
		public string Description { get; set; }
		public DateTime? ExpireDate { get; set; }
		public bool IsExpired { get; set; }
	}

	/// <summary>
	/// A named value of a licence.
	/// </summary>
	class LicenseFieldInfo
	{
		public string Name { get; set; }
		public string Value { get; set; }
	}
}
