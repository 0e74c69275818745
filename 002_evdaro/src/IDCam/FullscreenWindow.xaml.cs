using System.Windows;
using System.Windows.Threading;
using System;
using System.Windows.Input;

namespace IDCam
{
    /// <summary>
    /// Interaction logic for FullscreenWindow.xaml
    /// </summary>
    public partial class FullscreenWindow : Window
    {
        private App application;
        private int cameraIndex;
        
        public FullscreenWindow(int cameraIndex)
        {
            this.application = System.Windows.Application.Current as App;
            this.cameraIndex = cameraIndex;
            
            InitializeComponent();
        }

        private void FullscreenWindow_OnInitialized(object sender, EventArgs e)
        {
            // Set before the child control is built so its binding path, rooted at the
            // application, resolves.
            this.DataContext = application;

            SelectedFrameControl selectedFrameControl = new SelectedFrameControl(this.cameraIndex, null, true);
            // The index is baked into the binding path as text, so the window stays tied to that
            // camera slot of the selected frames.
            selectedFrameControl.SetBinding(DataContextProperty, "CameraManager.Competition.SelectedCameraFrameMarkers["+this.cameraIndex+"]");
            this.Content = selectedFrameControl;
            selectedFrameControl.MatchingRecordMarkerItemsControl.Visibility = Visibility.Collapsed;
        }

        private void FullscreenWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key;
            // Every key is translated by the camera manager, so this window carries no key
            // bindings of its own.
            IDCam.Library.KeyboardMeanings keyboardMeaning = application.CameraManager.GetKeyboardMeaning(key);
            application.CameraManager.ProcessKeyboard(keyboardMeaning);
        }
    }
}
