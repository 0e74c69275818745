/*
 * Settings dialog for the additional timing module. When it loads, it attaches status bar items to
 * the timing, IDCam, Timetronic windspeed and MyLaps connections. It then shows the settings in a
 * property grid and lists the dongles and cameras found. Clicking that list copies their serial
 * numbers to the clipboard and has the module re-read its OptiC state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using evdaro.Communication.Wpf;

namespace evdaro.AdditionalTimingLibrary
{
    public partial class AtlSettingsWindow : Window
    {
        private AdditionalTiming _atl;
        
        public AtlSettingsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loaded uses the module given here, so the window needs this constructor to show
        /// anything.
        /// </summary>
        public AtlSettingsWindow(AdditionalTiming atl):this()
        {
            _atl = atl;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            new StatusBarItem((Communication.Communication) _atl.Timing, TimingportElement);
            new StatusBarItem(_atl.IdCamPort, IDCamPortElement);            
            new StatusBarItem(_atl.timetronicWindspeed.Port, TimetronicsWindspeed);
            new StatusBarItem(_atl.MyLapsModule, MyLaps);
            
            
            //load iDCam settings into propertygrid
            PropertyGrid.HelpVisible = false;
            PropertyGrid.ToolbarVisible = false;
            PropertyGrid.SelectedObject = _atl.Settings;

            var donglesAndCams = _atl.Dongle.GetDongles();
            
            if (donglesAndCams.Count == 0)
            {
                DongleTextBlock.Text = @"No dongle or cameras were found!";
                return;
            }

            // For OptiC3 each line shows the license list. Otherwise the second single key decides
            // the text: HiRes gives "(Mini)", and anything else, including no second key, gives
            // "(Standard)". An example line is "001A2B - (Mini)".
            string output = @"Dongles found: " + Environment.NewLine + string.Join(Environment.NewLine,
                donglesAndCams
                    .Select(p => p.SerialNumber + @" - " +
                                 (_atl.OptiVersion == OptiCVersions.OptiC3 ? p.LicensesString :
                                     p.GetSingleOptiKeys().Skip(1).FirstOrDefault() == OptiKeys.HiRes ? "(Mini)" : "(Standard)")));
            DongleTextBlock.Text = output;
        }

        private void DongleTextBlock_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _atl.OptiExchange.RaiseLogEvent(OptiExchange.LogLevels.Error,
                "Dongle numbers were copied to Clipboard",null);
            // The serials are read again here instead of reusing the list shown, and the clipboard
            // is only written when at least one serial exists.
            var donglesAndCams = _atl.Dongle.GetDongles();
            if (donglesAndCams.Count > 0)
            Clipboard.SetText(string.Join(Environment.NewLine,
                donglesAndCams
                    .Select(p => p.SerialNumber )));
            _atl.InitOptiCVariable();
        }
    }
}
