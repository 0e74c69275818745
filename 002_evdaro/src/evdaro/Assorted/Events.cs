using System;
using System.ComponentModel;

namespace evdaro.Assorted
{
	/// <summary>
	/// Raises event handlers, directly or marshalled through an ISynchronizeInvoke; callable as Events.OnEvent(handler, ...) or handler.OnEvent(...). A null handler does nothing.
	/// </summary>
	public static class Events
	{
		/// <summary>
		/// Calls the handler with sender and e on the calling thread.
		/// </summary>
		public static void OnEvent(this EventHandler handler, object sender, EventArgs e)
		{
			handler?.Invoke(sender, e);
		}

		/// <summary>
		/// Calls the handler with sender and e. When <paramref name="synchronizationObject"/> needs an invoke, the
		/// call runs on its thread and this method waits for it, so handlers see events in the order they were raised;
		/// otherwise (also when it is null) the handler runs on the calling thread.
		/// </summary>
		public static void OnEvent<T>(this EventHandler<T> handler, object sender, T e, ISynchronizeInvoke synchronizationObject = null)
		{
			if (handler == null)
				return;
			if (synchronizationObject != null && synchronizationObject.InvokeRequired)
				synchronizationObject.Invoke(handler, new object[] { sender, e });
			else
				handler(sender, e);
		}
	}
}
