/*
 * Edits a list of TimingSettings shown in listBox1. On load it takes the list from DataContext.
 * The add button appends a new default TimingSettings and the remove button removes the selected
 * one; each then rebinds the list box and raises DeviceAddedOrRemoved with empty EventArgs. ports
 * is assigned only in the Loaded handler, so the list must be in DataContext before the control
 * loads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Interaction logic for MultipleSimpleTimingSettingsControl.xaml
    /// </summary>
    public partial class MultipleSimpleTimingSettingsControl : UserControl
    {
        private IList<TimingSettings> ports;
        public event EventHandler<EventArgs> DeviceAddedOrRemoved;


        public MultipleSimpleTimingSettingsControl()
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

            // The list is a plain IList with no change notification, and setting ItemsSource to
            // the same reference is not a change. Clearing it first makes the ListBox rebuild its
            // items from the list.
            listBox1.ItemsSource = null;
            listBox1.ItemsSource = ports;

            if (DeviceAddedOrRemoved != null)
                DeviceAddedOrRemoved.Invoke(this, new EventArgs());
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var ts = listBox1.SelectedItem as TimingSettings;
            ports.Remove(ts);

            listBox1.ItemsSource = null;
            listBox1.ItemsSource = ports;
            if (DeviceAddedOrRemoved != null)
                DeviceAddedOrRemoved.Invoke(this, new EventArgs());
        }
    }
}
