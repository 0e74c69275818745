//---------------------------------------------------------------------

namespace evdaro.Assorted
{
	#region TOKEN_ELEVATION struct
	/// <summary>
	/// Provides UAC elevation status
	/// </summary>
	public struct TOKEN_ELEVATION
	{
		/// <summary>
		/// TRUE if the token is elevated; otherwise, false
		/// </summary>
		public uint TokenIsElevated;
	}
	#endregion TOKEN_ELEVATION
	//---------------------------------------------------------------------

	#region TOKEN_ELEVATION_TYPE enum
	/// <summary>
	/// Specifies the elevation level
	/// </summary>
	public enum TOKEN_ELEVATION_TYPE : int
	{
		/// <summary>
		/// Windows is running with UAC off.
		/// </summary>
		TokenElevationTypeDefault = 1,
		/// <summary>
		/// Windows is running with UAC on and the user is an administrator, or the 
		/// current running program has had UAC elevated.
		/// </summary>
		TokenElevationTypeFull,
		/// <summary>
		/// Windows is running with UAC on and the user is a standard user.
		/// </summary>
		TokenElevationTypeLimited,
	}
	#endregion TOKEN_ELEVATION_TYPE
	//---------------------------------------------------------------------

	#region RawKeyEventHandler delegate
	public delegate void RawKeyEventHandler(object sender, RawKeyEventArgs args);
	#endregion RawKeyEventHandler delegate
	//---------------------------------------------------------------------
}
