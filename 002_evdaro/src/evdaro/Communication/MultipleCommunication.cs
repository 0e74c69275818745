using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace evdaro.Communication
{
	/// <summary>
	/// A set of ports of one kind, one per settings entry, handled together.
	/// Builds one TPort per settings entry with the constructor TPort(ISynchronizeInvoke, TSettings); the ports
	/// open themselves or are opened by the caller. Lines of every port reach OnLineReceived.
	/// </summary>
	public class MultipleCommunication<TPort, TSettings>
		where TPort : Communication
		where TSettings : CommunicationSettings
	{
		/// <summary>
		/// No ports.
		/// </summary>
		protected MultipleCommunication()
			: this(null, new TSettings[0])
		{
		}

		public MultipleCommunication(TSettings[] settings)
			: this(null, settings)
		{
		}

		/// <param name="synchronizeObject">passed to every port, which raises its events through it; may be null</param>
		public MultipleCommunication(ISynchronizeInvoke synchronizeObject, IList<TSettings> settings)
		{
			PortSettings = settings ?? new TSettings[0];
			foreach (var portSettings in PortSettings)
				Ports.Add((TPort)Activator.CreateInstance(typeof(TPort), synchronizeObject, portSettings));
			RegisterEvents();
		}

		/// <summary>
		/// The ports, in the order of PortSettings.
		/// </summary>
		public List<TPort> Ports { get; } = new List<TPort>();

		public IList<TSettings> PortSettings { get; }

		/// <summary>
		/// Reconnects every port.
		/// </summary>
		public void Reconnect()
		{
			foreach (var port in Ports)
				port.Reconnect();
		}

		/// <summary>
		/// Subscribes to the events of every port; called once by the constructor after the ports are built.
		/// </summary>
		public virtual void RegisterEvents()
		{
			foreach (var port in Ports)
				port.LineReceived += OnLineReceived;
		}

		public virtual void UnregisterEvents()
		{
			foreach (var port in Ports)
				port.LineReceived -= OnLineReceived;
		}

		/// <summary>
		/// A line from one of the ports (the sender).
		/// </summary>
		protected virtual void OnLineReceived(object sender, LineReceivedEventArgs e)
		{
		}
	}
}
