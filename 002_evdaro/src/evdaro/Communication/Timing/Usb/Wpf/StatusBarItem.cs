using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using evdaro.Communication.Timing.Usb.Properties;

namespace evdaro.Communication.Timing.Usb.Wpf
{
    /// <summary>
    /// Displays the connection state of the device on the specified visual. Right clicking the visual shows a contextmenu. Clicking the MenuItem on the contenxtmenu shows a TestWindow where all data received can be viewed.
    /// The color of the visual can be configured via the resource "TimyStatusBarItem.Connected" and "TimyStatusBarItem.Disconnected".
    /// </summary>
    public class StatusBarItem
    {
        /// <summary>
        /// Captured once at construction so the device count is appended to the original text each
        /// refresh, not stacked on earlier counts.
        /// </summary>
        private string baseText;
        private DaldemexTimy timyUsb;
        private FrameworkElement visual;
        private ContextMenu contextMenu;
        private Brush connectedColor;
        private Brush connectingColor;
        private Brush disconnectedColor;

        /// <summary>
        /// Displays the connection state of the usb device on the specified visual. Right clicking the visual shows a contextmenu. Clicking the MenuItem on the contenxtmenu shows a TestWindow where all data received can be viewed.
        /// The color of the label can be configured via the resource "TimyStatusBarItem.Connected" and "TimyStatusBarItem.Disconnected".
        /// </summary>
        /// <param name="timy"></param>
        /// <param name="element"></param>
        public StatusBarItem(DaldemexTimy timy, FrameworkElement element)
            : this(element)
        {
            // Runs after the element constructor, so visual, baseText and the mouse handler are
            // already set.
            this.timyUsb = timy;
            this.GetColors();
            // Subscribe first, then Refresh, so the initial state is shown and later changes are
            // followed.
            timy.DeviceConnectionStateChanged += new EventHandler<DeviceChangedEventArgs>(TimyUsb_DeviceConnectionStateChanged);
            Refresh();
        }

        /// <summary>
        /// Initialize the visual with colors.
        /// </summary>
        /// <param name="element"></param>
        public StatusBarItem(FrameworkElement element)
        {
            this.visual = element;
            this.baseText = GetBaseText();
            this.GetColors();
            element.MouseDown += new MouseButtonEventHandler(visual_MouseDown);
        }

        // Fetch color resources
        private void GetColors()
        {
            // Resources are looked up from the visual once; missing or non-Brush resources fall
            // back to fixed colours, and later resource changes are not picked up.
            connectedColor = visual.TryFindResource("TimyStatusBarItem.Connected") as Brush ?? new SolidColorBrush(Colors.LightGreen);
            connectingColor = visual.TryFindResource("TimyStatusBarItem.Connecting") as Brush ?? new SolidColorBrush(Colors.Orange);
            disconnectedColor = visual.TryFindResource("TimyStatusBarItem.Disconnected") as Brush ?? new SolidColorBrush(Colors.Red);
        }

        // Get the underlying Basicstring of the visual (e.g. Text of TextBlock)
        private string GetBaseText()
        {
            // Only TextBlock, the WPF StatusBarItem and Label are accepted; any other visual
            // throws NotSupportedException at construction.
            if (visual is TextBlock)
                return (visual as TextBlock).Text;
            else if (visual is System.Windows.Controls.Primitives.StatusBarItem)
                return (visual as System.Windows.Controls.Primitives.StatusBarItem).Content.ToString();
            else if (visual is Label)
                return (visual as Label).Content.ToString();

            throw new NotSupportedException();
        }

        #region Menu

        /// <summary>
        /// Only a right button press opens the menu; the menu is built once and reused.
        /// </summary>
        private void visual_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                var menu = CreateContextMenu();
                visual.ContextMenu = menu;
                visual.ContextMenu.IsOpen = true;
            }
        }

        private ContextMenu CreateContextMenu()
        {
            if (contextMenu == null)
            {
                contextMenu = new ContextMenu();
                var menuItem = new MenuItem { Header = "Test Window" };
                menuItem.Click += new RoutedEventHandler(menuItem_Click);
                contextMenu.Items.Add(menuItem);
            }
            return contextMenu;
        }

        /// <summary>
        /// Each click opens a new test window; that window removes its own device handlers when it
        /// closes.
        /// </summary>
        private void menuItem_Click(object sender, RoutedEventArgs e)
        {
            TimyUsbTestWindow window = new TimyUsbTestWindow(timyUsb);
            window.Show();
        }

        #endregion

        #region Icon and Text

        private void TimyUsb_DeviceConnectionStateChanged(object sender, DeviceChangedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Invoke marshals to the visual's thread because the device event may arrive on another
        /// thread.
        /// </summary>
        private void Refresh()
        {
            visual.Dispatcher.Invoke(new Action(() =>
            {
                // The visual is disabled whenever USB is off.
                visual.IsEnabled = timyUsb.UsbEnabled;

                if (timyUsb.UsbEnabled)
                {
                    if (timyUsb != null)
                    {
                        var dummyTimy = timyUsb.CountConnectedDevices > 0;
                        SetForeground(dummyTimy ? connectedColor : disconnectedColor);
                        // A positive count is appended in parentheses, e.g. "Timy" with two
                        // devices becomes "Timy (2)"; zero shows the bare text.
                        SetText(baseText + (timyUsb.CountConnectedDevices > 0 ? ($" ({timyUsb.CountConnectedDevices})") : ""));
                    }
                }
                else
                {
                    // USB off: the colour is cleared back to the style's value and the count
                    // removed.
                    ClearForeground();
                    SetText(baseText);
                }
            }));
        }

        /// <summary>
        /// Despite the name, this clears the Background, matching SetForeground below.
        /// </summary>
        private void ClearForeground()
        {
            if (visual is TextBlock)
                (visual as TextBlock).ClearValue(TextBlock.BackgroundProperty);
            else
                if (visual is ContentControl)
                (visual as ContentControl).ClearValue(Control.BackgroundProperty);
        }

        /// <summary>
        /// Colours the Background of a TextBlock or ContentControl; other visuals are left
        /// unchanged.
        /// </summary>
        private void SetForeground(Brush brush)
        {
            if (visual is TextBlock)
                (visual as TextBlock).Background = brush;
            else
                if (visual is ContentControl)
                (visual as ContentControl).Background = brush;
        }

        /// <summary>
        /// Other visual types throw NotSupportedException.
        /// </summary>
        private void SetText(string text)
        {
            if (visual is TextBlock)
                (visual as TextBlock).Text = text;
            else
                if (visual is ContentControl)
                (visual as ContentControl).Content = text;
            else
                throw new NotSupportedException();
        }
        #endregion
    }
}
