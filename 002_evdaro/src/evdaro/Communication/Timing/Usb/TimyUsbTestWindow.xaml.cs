/*
 * Shows a live test view of a USB timing device. Loaded subscribes to the device's connection and
 * line events, Closing unsubscribes them, and the buttons start, stop or send typed commands.
 * Received lines are added to the top of the list with a time stamp and device id, and a text
 * block shows how many devices are connected. The device must be passed through the second
 * constructor before the window loads, because Loaded uses it directly.
 */
using System;
using System.Windows;
using evdaro.Communication.Timing.Usb.Localization;
using evdaro.Communication.Twen;
using evdaro.Communication.Timing.Wpf;

namespace evdaro.Communication.Timing.Usb
{
    /// <summary>
    /// Interaction logic for TimyUsbTestWindow.xaml
    /// </summary>
    public partial class TimyUsbTestWindow
    {
        private DaldemexTimy timyUsb;

        public TimyUsbTestWindow()
        {
            InitializeComponent();
        }

        public TimyUsbTestWindow(DaldemexTimy timyUsb)
            : this()
        {
            this.timyUsb = timyUsb;
        }

        #region UI

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            timyUsb.DeviceConnectionStateChanged += new EventHandler<DeviceChangedEventArgs>(Timy_UsbDeviceChanged);
            timyUsb.LineReceived += new EventHandler<DataReceivedEventArgs>(Timy_UsbLineReceived);
            // Fills in the count text once at load instead of waiting for the first connection
            // change event.
            UpdateConnectedTimysTextblock();
        }

        private void Timy_UsbLineReceived(object sender, DataReceivedEventArgs e)
        {
            // Runs on the window's dispatcher thread, because WPF controls may only be touched
            // from the thread that owns them; Invoke blocks the caller until the insert is done.
            Dispatcher.Invoke(new Action(() =>
                {
                    // Lines of exactly 12 characters are dropped only while the heartbeat checkbox
                    // is unticked; a null (indeterminate) IsChecked does not equal false, so those
                    // lines are kept then.
                    if (e.Data.Length == 12 && HeartbeatCheckbox.IsChecked == false)
                        return; // Microcode bei Heartbeat

                    // Inserting at index 0 keeps the newest line on top; for device id 2 and data
                    // "abc" the entry reads "<time>: [2: abc", and without a device it reads
                    // "<time>: abc".
                    LinesListBox.Items.Insert(0, DateTime.Now.ToLongTimeString() + ":" +
                        (e.Device != null ? " [" + e.Device.Id.ToString() : "") + ": " + e.Data);
                }));
        }

        private void Timy_UsbDeviceChanged(object sender, DeviceChangedEventArgs e)
        {
            UpdateConnectedTimysTextblock();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Detaching here stops the device's events from holding on to the closed window and
            // from calling into its dispatcher later.
            timyUsb.DeviceConnectionStateChanged -= Timy_UsbDeviceChanged;
            timyUsb.LineReceived -= Timy_UsbLineReceived;
        }

        private void Close_CButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonStart_Click(object sender, RoutedEventArgs e)
        {
            timyUsb.Start();
        }

        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            timyUsb.Stop();
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            Send();
        }

        private void Send()
        {
            timyUsb.SendCommand(SendTextBlock.Text);
            // Select Text so that user can change it immediately
            SendTextBlock.SelectAll();
        }

        private void TextBlock_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return) { Send(); }
        }

        private void UpdateConnectedTimysTextblock()
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    string text = "";
                    // With zero devices the NoTimyFound text is used; otherwise the count, for
                    // example "2", is passed as the format argument to the TimyFound text.
                    if (timyUsb.CountConnectedDevices == 0)
                    {
                        text = Localization.Localization.GetText("TimyUsbTestWindow.NoTimyFound");
                    }
                    else
                    {
                        text = Localization.Localization.GetText("TimyUsbTestWindow.TimyFound",
                                                                        timyUsb.CountConnectedDevices.ToString());
                    }
                    ConnectedTimysTextBlock.Text = text;
                }));
        }

        #endregion
    }
}
