using System;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.Communication.Wpf
{
	/// <summary>
	/// Binds to a CommunicationSettings as DataContext and shows the address fields of its layer only. Any other
	/// DataContext leaves the control disabled.
	/// </summary>
	public partial class CommunicationSettingsControl : UserControl
	{
		public CommunicationSettingsControl()
		{
			InitializeComponent();
			LayerComboBox.ItemsSource = Enum.GetValues(typeof(CommunicationSettings.enumLayer));
			PortsComboBox.ItemsSource = Serial.SerialPort.AvailablePorts;
			BaudratesComboBox.ItemsSource = Serial.SerialPort.ValidBaudrates;
			// Runs before any DataContext is set, so the control starts disabled with every panel
			// collapsed.
			UpdateVisibility();
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateVisibility();
		}

		private void LayerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Switching the layer shows the matching address fields at once.
			UpdateVisibility();
		}

		private void UpdateVisibility()
		{
			var settings = DataContext as CommunicationSettings;
			IsEnabled = settings != null;
			// Without settings the layer is null and matches no case, so all panels collapse.
			var layer = settings?.Layer;
			SerialGrid.Visibility = Show(layer == CommunicationSettings.enumLayer.Serial);
			TcpClientPanel.Visibility = Show(layer == CommunicationSettings.enumLayer.TcpClient);
			TcpServerTextBox.Visibility = Show(layer == CommunicationSettings.enumLayer.TcpServer);
			UdpSenderPanel.Visibility = Show(layer == CommunicationSettings.enumLayer.UdpSender);
			UdpReceiverTextBox.Visibility = Show(layer == CommunicationSettings.enumLayer.UdpReceiver);
		}

		private static Visibility Show(bool visible)
		{
			return visible ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
