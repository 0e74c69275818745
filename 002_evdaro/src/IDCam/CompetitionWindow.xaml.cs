/*
 * Dockable competition panel that shows queue sizes and opens dialogs for new, loaded and exported
 * competitions. On load it binds to the App, subscribes to the camera manager's record-state event
 * and starts a half-second timer. Unload stops the timer and removes both handlers. While
 * recording is active, the toolbar is disabled so competitions can't be switched.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AvalonDock;

namespace IDCam
{
    public partial class CompetitionWindow : DockableContent
    {
        private App application;
        private DispatcherTimer timer;

        public CompetitionWindow()
        {
            this.InitializeComponent();
        }

        private void CompetitionWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            application = System.Windows.Application.Current as App;
            DataContext = application;
            // Must be paired with the removals in Unloaded and Closing; otherwise the manager's
            // event keeps a reference to this window.
            application.CameraManager.RecordStateChanged += OnRecordStateChanged;

            timer = new DispatcherTimer();
            // At 500 ms the two queue counters refresh twice a second.
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void CompetitionWindow_OnUnloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
            timer.Tick -= Timer_Tick;
            application.CameraManager.RecordStateChanged -= OnRecordStateChanged;
        }

        private void CompetitionWindow_OnClosing(object sender, CancelEventArgs e)
        {
            application.CameraManager.RecordStateChanged -= OnRecordStateChanged;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The tick runs on the UI thread, so the text blocks can be written directly.
            FramesInHistoryQueueTextBlock.Text = "Frames in History-Queue: " + application.CameraManager.FrameBuffer.FrameCount;
            FramesInRecordQueueTextBlock.Text = "Frames in Record-Queue: " + application.CameraManager.FrameRecord.FrameCount;
        }

        private void OnRecordStateChanged(object sender, RecordStateChangedEventArgs e)
        {
            // Follows the recording flag: true disables the toolbar, false enables it again.
            ToolBar.IsEnabled = !e.IsRecording;
        }

        private void NewCompetitionButton_Click(object sender, RoutedEventArgs e)
        {
            NewCompetitionWindow newCompetitionWindow = new NewCompetitionWindow(null);
            newCompetitionWindow.ShowDialog();
        }


        private void LoadCompetitionButton_Click(object sender, RoutedEventArgs e)
        {
            OpenCompetitionWindow characterSelectorWindow = new OpenCompetitionWindow();
            // ShowDialog returns bool?, so comparing with true treats both false and null as
            // cancelled.
            if (characterSelectorWindow.ShowDialog() == true)
            {
                if (characterSelectorWindow.SelectedCompetition != null)
                {
                    application.CameraManager.LoadCompetition(characterSelectorWindow.SelectedCompetition.Filename);
                }
            }
        }

        private void OpenFolderButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Passing a folder path to Process.Start opens that folder in the shell.
            System.Diagnostics.Process.Start(application.CameraManager.Settings.CompetitionLocation);
        }

        private void CurrentCompetitionFilename_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the folder that contains the competition's settings file, not the file itself.
            System.Diagnostics.Process.Start(Path.GetDirectoryName(application.CameraManager.Competition.SettingsFilename));
        }

        private void ExportBibsButton_OnClick(object sender, RoutedEventArgs e)
        {
            ExportBibsWindow exportBibsWindow = new ExportBibsWindow();
            exportBibsWindow.ShowDialog();
        }
    }
}
