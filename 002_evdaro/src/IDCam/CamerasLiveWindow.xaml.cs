/*
 * Hosts the live camera views in a dockable pane and binds them to the running App. The grid
 * holding the views is sized by camera count when it loads. Each live control adds itself to a
 * static list shared by all instances of the window.
 */
using evdaro.CameraCapture;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using AvalonDock;
using IDCam;
using System;

namespace IDCam
{
    public partial class CamerasLiveWindow : DockableContent
    {
        /// <summary>
        /// Shared by every window instance. Controls are added on each Loaded and are not removed
        /// in this class, so a control that loads twice is listed twice.
        /// </summary>
        public static List<CameraLiveControl> liveControls = new List<CameraLiveControl>();
        
        private App application;

        public CamerasLiveWindow()
        {
            InitializeComponent();
        }

        private void CameraItemsControl_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void CamerasLiveWindow_OnInitialized(object sender, EventArgs e)
        {
            application = System.Windows.Application.Current as App;
            DataContext = application;
        }
        private void CamerasLiveWindow_OnClosing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// The application field is set in OnInitialized, which WPF raises before Loaded. Two
        /// cameras are stacked as 2 rows by 1 column. Three or four cameras use a 2 by 2 grid,
        /// leaving one cell empty for three. Zero or more than four cameras keep the layout set in
        /// XAML.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as UniformGrid;
            switch (application.CameraManager.Cameras.Count)
            {

                case 1: grid.Rows = 1; grid.Columns = 1; break;
                case 2: grid.Rows = 2; grid.Columns = 1; break;
                case 3:
                case 4:
                    grid.Rows = 2;
                    grid.Columns = 2;
                    break;
                default: break;
            }
        }

        private void CameraLiveControl_OnInitialized(object sender, EventArgs e)
        {
        }

        private void CameraLiveControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            liveControls.Add(sender as CameraLiveControl);
        }

        private void CameraLiveControl_OnSettingsChanged(object sender, EventArgs e)
        {
            // Each live control's settings change goes to bdf on the manager's ApplicationVersion.
            application.CameraManager.ApplicationVersion.bdf();
        }
    }
}
