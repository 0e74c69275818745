/*
 * Lists the NDI sources that a Finder discovers once the control loads. Picking one copies its
 * computer and source names into the NdiStreamCaptureSettings held in the DataContext and shows
 * them in the matching text boxes.
 */
using System.Windows;
using System.Windows.Controls;

using NewTek.NDI;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Interaction logic for NdiStreamCaptureSettingsControl.xaml
    /// </summary>
    public partial class NdiStreamCaptureSettingsControl : UserControl
    {
        private NdiStreamCaptureSettings data;

        private Finder NdiFinder;


        public NdiStreamCaptureSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets up initial data for this user control
        /// </summary>
        private void NdiCameraCaptureSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A new Finder is created on every Loaded event, and its Sources collection is bound
            // directly as the combo box's items.
            NdiFinder = new Finder(true, null, null);
            AvalableSourcesComboBox.ItemsSource = NdiFinder.Sources;
        }

        private void AvalableSourcesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection can be null, for example when the list changes, so only an actual
            // Source is copied.
            Source source = AvalableSourcesComboBox.SelectedItem as Source;
            if (source != null)
            {
                var dc = this.DataContext as NdiStreamCaptureSettings;
                dc.ComputerName = source.ComputerName;
                // The setting is changed in code rather than through the text box, so the binding
                // target is refreshed explicitly to show the new value.
                this.ComputerNameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                dc.SourceName = source.SourceName;
                this.SourceNameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
        }

    }
}
