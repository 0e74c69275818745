/*
 * Code-behind for the settings window of an OptiExchange instance. On load, it pairs each output's
 * communication object, or the list of its ports, with a status element from the XAML. It also
 * adds a tab holding a Windows Forms property grid for that output's settings, and then shows the
 * whole settings object in the main grid. The debug buttons feed made-up wind and
 * intermediate-time messages into the exchange for the current heat.
 */
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Assorted;
using evdaro.Competition;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Interaction logic for ExchangeSettingsWindow.xaml
    /// </summary>
    public partial class ExchangeSettingsWindow : Window
    {
        OptiExchange exchange;

        public ExchangeSettingsWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML controls exist before the exchange
        /// is stored. window_Loaded and the debug handlers need this exchange, and only this
        /// constructor sets it.
        /// </summary>
        public ExchangeSettingsWindow(OptiExchange exchange) : this()
        {
            this.exchange = exchange;
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // Make debug panel visible if debugger is attached
            this.DebugPanel.Visibility = Debugger.IsAttached ? Visibility.Visible : Visibility.Collapsed;


            // Each StatusBarItem is handed a communication or a list of ports plus the XAML
            // element it belongs to; no reference to it is kept here.
            new Communication.Wpf.StatusBarItem(this.exchange.DaldemexOutput, this.DaldemexOutPortElement);
            addSettingsTab(this.exchange.Settings.DaldemexOutputPort, "Daldemex Output Port");

            // Outputs with several ports expose Ports, which are cast to the base Communication
            // type and collected into a list.
            new Communication.Wpf.StatusBarItem(this.exchange.DaldemexVersatileExchangeOutput.Ports.Cast<Communication.Communication>().ToList(), this.DaldemexVersatileOutputPortElement);
            addSettingsTab(this.exchange.Settings.DaldemexVersatileExchangeProtocolOutput, "Daldemex Versatile Output Port");

            new Communication.Wpf.StatusBarItem(this.exchange.DaldemexDisplayOutput.Ports.Cast<Communication.Communication>().ToList(), this.DisplayPortElement);
            addSettingsTab(this.exchange.Settings.DaldemexDisplayOutput, "Daldemex Display Port");

            new Communication.Wpf.StatusBarItem(this.exchange.LegacyColumnsOutput, this.ColumnsOutputElement);
            addSettingsTab(this.exchange.Settings.LegacyColumnsOutput, "Daldemex Columns Protocol Output");

            new Communication.Wpf.StatusBarItem(this.exchange.NSWHarnessScoreboardOutput, this.NSWHarnessScoreboard);
            addSettingsTab(this.exchange.Settings.NSWHarnessScoreboardOutput, "NSW Harness Scoreboard");

            new Communication.Wpf.StatusBarItem(this.exchange.NSWHarnessStartlistcoreboardOutput, this.NSWHarnessStartlistScoreboard);
            addSettingsTab(this.exchange.Settings.NSWHarnessStartlistScoreboardOutput, "NSW Harness Startlist Scoreboard");

            new Communication.Wpf.StatusBarItem(this.exchange.ScreensClient, this.ScreensClientPort);
            addSettingsTab(this.exchange.Settings.ScreensClient, "ScreensClient");

            new Communication.Wpf.StatusBarItem(this.exchange.Infosystem, this.InfosystemPort);
            addSettingsTab(this.exchange.Settings.Infosystem, "Infosystem");

            new Communication.Wpf.StatusBarItem(this.exchange.OptiXmlSockets.Ports.Cast<Communication.Communication>().ToList(), this.OptiXmlSockets);
            addSettingsTab(this.exchange.Settings.OptiXmlSocket, "OptiXmlSocket");

            this.propertyGrid1.ToolbarVisible = false;
            this.propertyGrid1.HelpVisible = false;
            // The tabs and the main grid edit the same settings instances, so a change made in one
            // is the same object state seen in the other.
            this.propertyGrid1.SelectedObject = this.exchange.Settings;
        }

        /// <summary>
        /// Wraps a Windows Forms PropertyGrid in a WindowsFormsHost so it can sit in a WPF tab, and
        /// edits go straight to the passed object. Tabs appear in the order of the calls in
        /// window_Loaded.
        /// </summary>
        private void addSettingsTab(object obj, string title)
        {
            TabItem tab = new TabItem() { Header = title };
            System.Windows.Forms.Integration.WindowsFormsHost host = new System.Windows.Forms.Integration.WindowsFormsHost();
            tab.Content = host;

            System.Windows.Forms.PropertyGrid propertyGrid = new System.Windows.Forms.PropertyGrid
            {
                SelectedObject = obj,
                HelpVisible = false,
                ToolbarVisible = false
            };
            host.Child = propertyGrid;

            this.TabPanel.Items.Add(tab);
        }

        private void debug_heatwind(object sender, RoutedEventArgs e)
        {
            // Sends a random wind in metres per second for the current heat, or for heat id 0 when
            // there is none.
            this.exchange.ProcessHeatWind(new HeatWind()
            {
                HeatId = this.exchange.currentHeat?.Id ?? 0,
                Wind = (decimal)Assorted.Random.Next(-5d, 5d, 1),
                WindUnit = WindUnits.MetersPerSecond
            });
        }

        private void debug_heatintermediate(object sender, RoutedEventArgs e)
        {
            // The runtime is the clock time minus the heat's start; without a current heat, a
            // default Time is subtracted instead.
            Time runtime = Clock.CurrentTime.Subtract(this.exchange.currentHeat?.Starttime ?? new Time());
            this.exchange.ProcessHeatIntermediate(new HeatIntermediate()
            {
                HeatId = this.exchange.currentHeat?.Id ?? 0,
                HoldTime = TimeSpan.FromSeconds(5),
                Runtime = runtime,
                RuntimePrecision = Precision.p1_100
            });
        }

        private void debug_showdebugwindow(object sender, RoutedEventArgs e)
        {
            this.exchange.additionalTiming.ShowDebugWindow();
        }
    }
}
