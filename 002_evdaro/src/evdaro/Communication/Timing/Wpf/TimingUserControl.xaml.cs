/*
 * WPF code-behind that shows the last channel event of the Timing in its DataContext. For the
 * Daldemex Timy PC timer, it also colours one text block per channel state. Loaded subscribes and
 * Unloaded unsubscribes using the same device test. The DataContext therefore has to be the same
 * Timing at both times, or a handler is left attached.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace evdaro.Communication.Timing.Wpf
{
    /// <summary>
    /// Interaction logic for TimingUserControl.xaml
    /// </summary>
    public partial class TimingUserControl : System.Windows.Controls.UserControl
    {
        public TimingUserControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // When DataContext is not a Timing, nothing is subscribed and the state row keeps its
            // designed visibility.
            var timing = this.TimingPort;

            if (timing != null)
            {
                timing.TimingEvents.Channel += Timing_Channel;

                // Only the Daldemex_Timy_PCTimer device reports channel states. For every other device
                // the C0–C7 row is hidden.
                if (timing.TimingSettings.Device == Devices.Daldemex_Timy_PCTimer)

                    timing.TimingEvents.ChannelStatesReceived += Timing_ChannelStatesReceived;
                else
                    TimyChannelStatesStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Timing timing = TimingPort;

            if (timing != null)
            {
                timing.TimingEvents.Channel -= Timing_Channel;

                if (timing.TimingSettings.Device == Devices.Daldemex_Timy_PCTimer)
                    timing.TimingEvents.ChannelStatesReceived -= Timing_ChannelStatesReceived;
            }
        }

        private void Timing_Channel(object sender, ChannelEventArgs e)
        {
            // Shows the channel name, then the time, for example "St" followed by the time text.
            LastChannelTextBlock.Text = e.Channel + " " + e.Time.ToString();
        }

        private void Timing_ChannelStatesReceived(object sender, ChannelStatesEventArgs e)
        {
            try
            {
                // Shown again on every update, even if Loaded collapsed it.
                this.TimyChannelStatesStackPanel.Visibility = System.Windows.Visibility.Visible;
                
                // Channel i colours the panel's i-th child: Salmon when true, WhiteSmoke when
                // false. The children must be TextBlocks in channel order. If there are more
                // channels than children, the catch below swallows the error and the channels
                // already coloured keep their new colours.
                for (int i = 0; i < e.Channels.Length; i++)
                {
                    (this.TimyChannelStatesStackPanel.Children[i] as TextBlock).Background = new SolidColorBrush(e.Channels[i] ? Colors.Salmon : Colors.WhiteSmoke);
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
