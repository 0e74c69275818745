namespace evdaro.Communication
{
	/// <summary>
	/// Older names of the connection states that callers still use: Open is the old name of Connected.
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
