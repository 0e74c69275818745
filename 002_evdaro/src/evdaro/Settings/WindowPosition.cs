using System.Windows;

namespace evdaro.Settings
{
    /// <summary>
    /// Restores a WPF window from WindowPositionSettings and stores its place and size back when it closes.
    /// </summary>
    public class WindowPosition
    {
        private readonly WindowPositionSettings settings;
        private readonly Window window;

        /// <summary>
        /// Applies the stored position at once (call it from Loaded) and writes the position back
        /// into the settings object when the window closes; saving the file is up to its owner.
        /// </summary>
        public WindowPosition(WindowPositionSettings settings, Window window)
        {
            this.settings = settings;
            this.window = window;
            Restore();
            window.Closing += (sender, e) => Store();
        }

        /// <summary>
        /// Nothing is applied while no size is stored or when the stored place lies outside every
        /// screen, e.g. after a monitor was removed. The size is only applied to resizable windows.
        /// </summary>
        private void Restore()
        {
            if (settings == null || settings.Width <= 0 || settings.Height <= 0)
            {
                return;
            }
            var stored = new Rect(settings.Left, settings.Top, settings.Width, settings.Height);
            var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            if (!screen.IntersectsWith(stored))
            {
                return;
            }
            window.Left = stored.Left;
            window.Top = stored.Top;
            if (window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                window.Width = stored.Width;
                window.Height = stored.Height;
            }
            if (settings.Maximized)
            {
                window.WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// A maximized or minimized window stores its normal bounds.
        /// </summary>
        private void Store()
        {
            if (settings == null)
            {
                return;
            }
            Rect bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }
            settings.Left = bounds.Left;
            settings.Top = bounds.Top;
            settings.Width = bounds.Width;
            settings.Height = bounds.Height;
            settings.Maximized = window.WindowState == WindowState.Maximized;
        }
    }
}
