// Older names of the connection states and layers that callers still use; each constant is an enumConnectionState or a CommunicationSettings.enumLayer value.
namespace evdaro.Communication
{
	/// <summary>
	/// Open is the old name of Connected.
	/// </summary>
	public static class ConnectionStates
	{
		public const enumConnectionState Open = enumConnectionState.Connected;
		public const enumConnectionState Connected = enumConnectionState.Connected;
	}

	public static class RbCommunicationStates
	{
		public const enumConnectionState Open = enumConnectionState.Connected;
	}

	public static class ComLayer
	{
		public const CommunicationSettings.enumLayer Serial = CommunicationSettings.enumLayer.Serial;
	}
}
