using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace evdaro.Communication.Wpf
{
	/// <summary>
	/// Shows the connection state of one or more ports on a status bar visual.
	/// Colours the visual after the connection state of the ports and appends the number of connected TCP clients,
	/// e.g. "OPTI (2)". The colours can be set through the resources "CommunicationStatusBarItem.Connected",
	/// ".Connecting" and ".Disconnected". The visual is disabled while no port is enabled.
	/// </summary>
	public class StatusBarItem
	{
		private readonly List<Communication> ports;
		private readonly FrameworkElement visual;
		private readonly string baseText;
		private readonly Brush connectedColor;
		private readonly Brush connectingColor;
		private readonly Brush disconnectedColor;

		public StatusBarItem(Communication port, FrameworkElement element)
			: this(new List<Communication> { port }, element)
		{
		}

		/// <summary>
		/// Several ports are shown as one: connected when all enabled ports are, connecting when one is.
		/// </summary>
		public StatusBarItem(List<Communication> ports, FrameworkElement element)
		{
			this.ports = ports;
			visual = element;
			// Only TextBlock and content controls (Label, the WPF StatusBarItem) carry a text.
			if (element is TextBlock)
				baseText = ((TextBlock)element).Text;
			else if (element is ContentControl)
				baseText = Convert.ToString(((ContentControl)element).Content);
			else
				throw new NotSupportedException();

			connectedColor = element.TryFindResource("CommunicationStatusBarItem.Connected") as Brush ?? new SolidColorBrush(Colors.LightGreen);
			connectingColor = element.TryFindResource("CommunicationStatusBarItem.Connecting") as Brush ?? new SolidColorBrush(Colors.Orange);
			disconnectedColor = element.TryFindResource("CommunicationStatusBarItem.Disconnected") as Brush ?? new SolidColorBrush(Colors.Red);

			foreach (var port in ports)
			{
				port.PortConnectionStateChanged += (s, e) => Refresh();
				port.ClientConnectionStateChanged += (s, e) => Refresh();
			}
			Refresh();
		}

		/// <summary>
		/// The events may come on any thread, so the visual is updated through its dispatcher.
		/// </summary>
		private void Refresh()
		{
			visual.Dispatcher.BeginInvoke(new Action(() =>
			{
				var enabled = ports.Where(p => p.Enabled).ToList();
				visual.IsEnabled = enabled.Count > 0;
				if (enabled.Count == 0)
				{
					SetBackground(null);
					SetText(baseText);
					return;
				}

				if (enabled.All(p => p.ConnectionState == enumConnectionState.Connected))
					SetBackground(connectedColor);
				else if (enabled.Any(p => p.ConnectionState == enumConnectionState.Connecting))
					SetBackground(connectingColor);
				else
					SetBackground(disconnectedColor);

				int clients = enabled.Sum(p => p.ConnectedClientsCount);
				SetText(baseText + (clients > 0 ? $" ({clients})" : ""));
			}));
		}

		/// <summary>
		/// Null clears the colour back to the style's value.
		/// </summary>
		private void SetBackground(Brush brush)
		{
			var property = visual is TextBlock ? TextBlock.BackgroundProperty : Control.BackgroundProperty;
			if (brush == null)
				visual.ClearValue(property);
			else
				visual.SetValue(property, brush);
		}

		private void SetText(string text)
		{
			if (visual is TextBlock)
				((TextBlock)visual).Text = text;
			else
				((ContentControl)visual).Content = text;
		}
	}
}
