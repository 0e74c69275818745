/*
 * Manages the docking layout of the main window. When the dock manager loads, it restores the pane
 * arrangement from a file in the settings directory, and a callback rebuilds each saved pane from
 * its stored name. If restoring fails, it copies the default layout file from the executable's
 * folder over the settings file and tries again. It then creates any missing core pane and shows
 * or closes the photofinish pane according to a setting. currentPanes is the pane list that every
 * method reads or updates, and CloseLayout saves the arrangement before closing the panes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using AvalonDock;

namespace IDCam
{
    public class WindowLayout
    {
        App app;
        MainWindow mainWindow;
        DockingManager manager;
        /// <summary>
        /// Panes are looked up here by exact type or by Name, so each pane's Name must equal its
        /// type name.
        /// </summary>
        public List<DockableContent> currentPanes = new List<DockableContent>();

        /// <summary>
        /// This field initializer runs before the constructor body, so Application.Current must
        /// already be an App.
        /// </summary>
        internal string panesConfigFile = Path.Combine((Application.Current as App).SettingsDirectory, "Layout.config");

        /// <summary>
        /// Sets the deserialization callback before the manager loads, so RestoreLayout can create
        /// pane content by name.
        /// </summary>
        public WindowLayout()
        {
            app = Application.Current as App;
            mainWindow = app.MainWindow as MainWindow;
            manager = mainWindow.dockManager;

            manager.Loaded += Manager_Loaded;
            manager.DeserializationCallback = Manager_DeserializationCallback;
        }

        private void Manager_Loaded(object sender, RoutedEventArgs e)
        {
            ShowLayout();
        }

        public void ShowLayout()
        {
            // clear previos layout
            foreach (var pane in currentPanes)
                pane.Close(true);
            currentPanes.Clear();

            // Floating windows are closed as well, so a restore does not stack up copies of
            // windows from the previous layout.
            foreach (var fwindow in manager.FloatingWindows)
                fwindow.Close();

            try
            {
                manager.RestoreLayout(panesConfigFile);
                currentPanes.AddRange(manager.DockableContents);
            }
            catch (Exception ex)
            {
                // The error message appears only when the file exists, so a missing file on first
                // run falls back to the default layout without a message.
                if (File.Exists(panesConfigFile))
                    MessageBox.Show("Layout file seems to be corrupted.\nWill use default layout.\nExceptions: " + ex.Message + (ex.InnerException != null ? ex.InnerException.Message : "") + "\n\nIf problem persist - close application and delete:\n\n", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);


                try
                {
                    // The copy overwrites the settings file, which replaces a corrupted layout
                    // with the default one that ships beside the executable.
                    File.Copy(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Layout.config"), panesConfigFile, true);

                    manager.RestoreLayout(panesConfigFile);
                    currentPanes.AddRange(manager.DockableContents);
                }
                catch (Exception ex2)
                {
                    MessageBox.Show("Не удалось загрузить компоновку.\nИскл: " + ex2.Message + (ex2.InnerException != null ? ex2.InnerException.Message : "") + "\n\n" + ex.StackTrace, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // DisplayPane creates only the panes whose type is missing, so panes the restore
            // already placed keep their positions.
            DisplayPane(typeof(CamerasLiveWindow));
            DisplayPane(typeof(RecordsWindow));
            DisplayPane(typeof(CompetitionWindow));
            DisplayPane(typeof(LogWindow));

            if (app.Settings.EnableOptiC3Photofinish)
                DisplayPane(typeof(PhotofinishWindow));
            else
                currentPanes.FirstOrDefault(a => a is PhotofinishWindow)?.Close(true);
        }

        public void CloseLayout()
        {
                        // The arrangement is saved while the panes are still open, and only then
                        // are they closed and the list cleared.
                        manager.SaveLayout(panesConfigFile);

            foreach (var pane in currentPanes)
                pane.Close(true);
            currentPanes.Clear();
        }

        void DisplayPane(Type type)
        {
            // Matches on the exact runtime type, so a subclass of the requested type does not
            // count as a match.
            var current = currentPanes.FirstOrDefault(a => a.GetType() == type);
            if (current == null)
            {
                current = Activator.CreateInstance(type) as DockableContent;
                // Naming the pane after its type lets a later restore map the saved entry back
                // through the deserialization callback.
                current.Name = type.Name;
                currentPanes.Add(current);

                current.Show(manager);
            }
        }

        void TryCreateCaptionPane(string name, Action createAction)
        {
            if (currentPanes.FirstOrDefault(a => a.Name == name) == null)
                createAction();

            // Shows the last pane in the list, which is the new pane only if createAction appended
            // one.
            currentPanes[currentPanes.Count - 1].Show(manager);
        }

        /// <summary>
        /// Any name other than the five pane types throws. In ShowLayout, an exception from
        /// RestoreLayout leads to the default-layout fallback.
        /// </summary>
        private void Manager_DeserializationCallback(object sender, DeserializationCallbackEventArgs e)
        {
            if (e.Name == typeof(CamerasLiveWindow).Name)
                e.Content = new CamerasLiveWindow() { Name = typeof(CamerasLiveWindow).Name };
            else if (e.Name == typeof(CompetitionWindow).Name)
                e.Content = new CompetitionWindow() { Name = typeof(CompetitionWindow).Name };
            else if (e.Name == typeof(RecordsWindow).Name)
                e.Content = new RecordsWindow() { Name = typeof(RecordsWindow).Name };
            else if (e.Name == typeof(LogWindow).Name)
                e.Content = new LogWindow() { Name = typeof(LogWindow).Name };
            else if (e.Name == typeof(PhotofinishWindow).Name)
                e.Content = new PhotofinishWindow() { Name = typeof(PhotofinishWindow).Name };
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Returns null when no RecordsWindow pane is open.
        /// </summary>
        public RecordsWindow RecordsWindow => currentPanes.FirstOrDefault(a => a is RecordsWindow) as RecordsWindow;
    }
}
