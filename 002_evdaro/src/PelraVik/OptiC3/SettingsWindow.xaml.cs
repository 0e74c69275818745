/*
 * Shows a settings control in a WPF window. The constructor stores the device object and software
 * type, and once the embedded SettingsControl has loaded, both are handed to it through SetOpti.
 */
using System.Windows;
using evdaro.Communication.Timing;

namespace PelraVik.OptiC3
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private OptiC3 opti;
        private evdaro.Communication.Timing.Timing timing;
        private SoftwareTypes type;

        public SettingsWindow(OptiC3 opti, SoftwareTypes type)
        {
            this.opti = opti;
            this.type = type;
            
            InitializeComponent();
        }

        private void SettingsWindow_OnInitialized(object sender, System.EventArgs e)
        {
        }

        private void SettingsWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The stored values are passed only on the control's Loaded event, after the constructor
        /// has set them.
        /// </summary>
        private void SettingsControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.SettingsControl.SetOpti(opti, type);
        }
    }
}
