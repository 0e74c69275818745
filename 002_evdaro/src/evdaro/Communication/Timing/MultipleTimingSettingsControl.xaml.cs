/*
 * Edits a list of TimingSettings bound through DataContext and shown in listBox1. Its add and
 * remove buttons change the list, rebind the list box and raise DeviceAddedOrRemoved with null
 * event arguments. ports is assigned only in the Loaded handler, so the list must be in place
 * before the control loads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Interaction logic for MultipleTimingSettingsControl.xaml
    /// </summary>
    public partial class MultipleTimingSettingsControl : UserControl
    {
        private IList<TimingSettings> ports;
        public event EventHandler<EventArgs> DeviceAddedOrRemoved;


        public MultipleTimingSettingsControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ports = this.DataContext as IList<TimingSettings>;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            TimingSettings ts = new TimingSettings();
            ports.Add(ts);

            // ports raises no change notification, and setting ItemsSource to the same reference
            // is not a change. Setting it to null first makes the ListBox rebuild from the list.
            listBox1.ItemsSource = null;
            listBox1.ItemsSource = ports;

            if (DeviceAddedOrRemoved != null)
                DeviceAddedOrRemoved.Invoke(this, null);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var ts = listBox1.SelectedItem as TimingSettings;
            ports.Remove(ts);

            listBox1.ItemsSource = null;
            listBox1.ItemsSource = ports;
            if (DeviceAddedOrRemoved != null)
                DeviceAddedOrRemoved.Invoke(this, null);
        }
    }
}
