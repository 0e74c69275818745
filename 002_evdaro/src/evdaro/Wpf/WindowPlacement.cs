using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml.Linq;

namespace evdaro.Wpf
{
    /// <summary>
    /// Saves a window's position, size and maximized state to a file and restores them.
    /// Keeps a window's placement in a small XML file:
    /// &lt;WindowPlacement Left="" Top="" Width="" Height="" State="Normal|Maximized" /&gt; (invariant numbers).
    /// </summary>
    public static class WindowPlacement
    {
        /// <summary>
        /// Restores the placement saved in <paramref name="filename"/>; call it in OnSourceInitialized, before the
        /// window shows. A missing or unreadable file changes nothing. A position that lies off all screens (a
        /// monitor was removed) is dropped and only the size is used.
        /// </summary>
        public static void LoadPlacement(Window window, string filename)
        {
            double left, top, width, height;
            WindowState state;
            try
            {
                if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                    return;
                XElement root = XDocument.Load(filename).Root;
                left = Read(root, "Left");
                top = Read(root, "Top");
                width = Read(root, "Width");
                height = Read(root, "Height");
                state = (WindowState)Enum.Parse(typeof(WindowState), (string)root.Attribute("State") ?? "Normal");
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException || e is FormatException || e is ArgumentException)
            {
                return;
            }
            if (width <= 0 || height <= 0)
                return;

            window.Width = width;
            window.Height = height;
            var placed = new Rect(left, top, width, height);
            var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            if (screen.IntersectsWith(placed))
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = left;
                window.Top = top;
            }
            window.WindowState = state == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
        }

        /// <summary>
        /// Saves the window's normal bounds (also while it is maximized or minimized) and whether it is maximized;
        /// a minimized window is saved as normal. The folder of the file is created when missing.
        /// </summary>
        public static void SavePlacement(Window window, string filename)
        {
            Rect bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
            if (bounds.IsEmpty)
                return;
            string folder = Path.GetDirectoryName(Path.GetFullPath(filename));
            Directory.CreateDirectory(folder);
            new XElement("WindowPlacement",
                new XAttribute("Left", bounds.Left.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Top", bounds.Top.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Width", bounds.Width.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Height", bounds.Height.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("State", window.WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal)).Save(filename);
        }

        static double Read(XElement root, string name)
        {
            return double.Parse((string)root.Attribute(name), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
