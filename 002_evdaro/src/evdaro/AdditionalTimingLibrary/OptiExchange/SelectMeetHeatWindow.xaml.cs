/*
 * Dialog that lists a meet's sessions, events and heats in a tree, narrows the list by typed text
 * and hands back the chosen heats in SelectedHeats. A heat can be taken by double-click, or
 * several by the Select button. The button reads the items held in the SelectedItemsContainer set
 * as the tree's DataContext, and events there expand to all their heats. Either way DialogResult
 * becomes true only when at least one heat was chosen, and Escape closes with false.
 */
using evdaro.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Interaktionslogik für SelectMeetHeatWindow.xaml
    /// </summary>
    public partial class SelectHeatFromMeetWindow : Window
    {
        private OptiMeet optiMeet;
        private OptiExchange exchange;
        private List<OptiHeat> selectedHeatList;

        private SelectedItemsContainer selectedHeats = new SelectedItemsContainer();
        

        public SelectHeatFromMeetWindow(OptiExchange exchange, OptiMeet meet)
        {
            this.exchange = exchange;
            this.optiMeet = meet;

            InitializeComponent();
        }

        private void SelectMeetHeat_Loaded(object sender, RoutedEventArgs e)
        {
            var positioner = new WindowPosition(exchange.Settings.SelectHeatFromMeetWindowSettings, this);
            MeetTreeView.DataContext = this.selectedHeats;

            // The tree binds to the Sessions collection itself, so the filter that FilterMeet sets
            // on its default view applies to the shown sessions.
            this.MeetTreeView.ItemsSource = optiMeet.Sessions;
        }

        private void FilterMeet(string filter = null)
        {
            // Only sessions are filtered. A session stays when its name, any event name or any
            // heat name contains the text, ignoring case, or when its number or any event number
            // equals the text exactly. Typing 12 keeps session 12 but not session 120 unless some
            // name contains 12; empty text keeps every session.
            System.Windows.Data.CollectionViewSource.GetDefaultView(optiMeet.Sessions).Filter = num =>
            {
                filter = filter.ToLower();
                OptiSession session = num as OptiSession;

                if (session.Name.ToLower().Contains(filter)) return true;

                int i = session.Nr;
                if (i.ToString() == filter) return true;

                foreach (OptiEvent evt in session.Events)
                {
                    if (evt.Name.ToLower().Contains(filter)) return true;

                    i = evt.Nr;
                    if (i.ToString() == filter) return true;

                    foreach (OptiHeat heat in evt.Heats)
                    {
                        if (heat.HeatName.ToLower().Contains(filter)) return true;
                    }
                }
                return false;
            };
        }

        /// <summary>
        /// Null until the double-click or Select handler runs; Escape leaves it null.
        /// </summary>
        public List<OptiHeat> SelectedHeats
        {
            get { return selectedHeatList; }
            private set { selectedHeatList = value; }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void TreeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-click is raised again on every parent item, handled or not; only the
            // clicked item, which the first click selected, is taken.
            if (!(sender as TreeViewItem).IsSelected)
                return;
            // Double-clicking a session or event leaves the list empty, so the dialog closes with
            // DialogResult false.
            SelectedHeats = new List<OptiHeat>();

            if ((sender as FrameworkElement).DataContext is OptiHeat)
            {
                SelectedHeats.Add((sender as FrameworkElement).DataContext as OptiHeat);
            }

            this.DialogResult = SelectedHeats.Count > 0;
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
                this.Close();
            }
        }

        private void FilterTextBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterMeet(FilterTextBlock.Text);
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedHeats = new List<OptiHeat>();

            // Sessions and other item types are skipped; a heat chosen both on its own and through
            // its event is added twice.
            foreach(var item in selectedHeats.SelectedItems)
            {
                if (item is OptiHeat)
                {
                    SelectedHeats.Add(item as OptiHeat);
                }
                else if (item is OptiEvent)
                {
                    SelectedHeats.AddRange((item as OptiEvent).Heats);
                }
            }

            this.DialogResult = SelectedHeats.Count > 0;
            this.Close();
        }
    }

    /// <summary>
    /// Plain holder for the tree's selected objects; the setter can replace the whole list.
    /// </summary>
    public class SelectedItemsContainer
    {
        private List<object> selectedItems = new List<object>();

        public List<object> SelectedItems
        {
            get { return selectedItems; }
            set { selectedItems = value; }
        }
    }
}
