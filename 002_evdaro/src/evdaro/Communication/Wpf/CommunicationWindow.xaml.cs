using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace evdaro.Communication.Wpf
{
	/// <summary>
	/// A log of what one port receives and sends, with a line to send.
	/// Lists received lines ("&lt;"), sent lines ("&gt;") and state changes, newest on top. The port is shared; the window
	/// only subscribes to it while open.
	/// </summary>
	public partial class CommunicationWindow
	{
		private readonly Communication communication;

		/// <param name="communication">any port, e.g. a Timing</param>
		public CommunicationWindow(Communication communication, string title)
		{
			InitializeComponent();
			this.communication = communication;
			Title = title;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			communication.LineReceived += Communication_LineReceived;
			communication.LineSent += Communication_LineSent;
			communication.PortConnectionStateChanged += Communication_StateChanged;
			communication.ClientConnectionStateChanged += Communication_StateChanged;
			UpdateState();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			communication.LineReceived -= Communication_LineReceived;
			communication.LineSent -= Communication_LineSent;
			communication.PortConnectionStateChanged -= Communication_StateChanged;
			communication.ClientConnectionStateChanged -= Communication_StateChanged;
		}

		private void Communication_LineReceived(object sender, LineReceivedEventArgs e)
		{
			AddLine("< " + e.Line);
		}

		private void Communication_LineSent(object sender, LineSentEventArgs e)
		{
			AddLine("> " + e.Line);
		}

		private void Communication_StateChanged(object sender, EventArgs e)
		{
			UpdateState();
			AddLine(communication.ConnectionState.ToString());
		}

		/// <summary>
		/// The events may come on any thread.
		/// </summary>
		private void AddLine(string text)
		{
			Dispatcher.BeginInvoke(new Action(() => LinesListBox.Items.Insert(0, DateTime.Now.ToLongTimeString() + " " + text)));
		}

		private void UpdateState()
		{
			Dispatcher.BeginInvoke(new Action(() =>
				StateTextBlock.Text = communication + ": " + communication.ConnectionState +
					(communication.ConnectedClientsCount > 0 ? " (" + communication.ConnectedClientsCount + ")" : "")));
		}

		private void ReconnectButton_Click(object sender, RoutedEventArgs e)
		{
			communication.Reconnect();
		}

		private void SendButton_Click(object sender, RoutedEventArgs e)
		{
			Send();
		}

		/// <summary>
		/// Return sends the same as the Send button.
		/// </summary>
		private void SendTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
				Send();
		}

		/// <summary>
		/// Sends the text framed by the port's delimiters and selects it, so it can be changed or sent again at once.
		/// </summary>
		private void Send()
		{
			communication.SendEncapsulated(SendTextBox.Text);
			SendTextBox.SelectAll();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
