using System.ComponentModel;

namespace evdaro.Settings
{
    /// <summary>
    /// The stored place and size of a window, kept inside a settings file (see WindowPosition).
    /// </summary>
    [TypeConverter(typeof(ExpandableConverter<WindowPositionSettings>))]
    public class WindowPositionSettings
    {
        public double Left { get; set; }
        public double Top { get; set; }
        /// <summary>
        /// Zero until the window has been closed once; a zero size means nothing is stored yet.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }
        public bool Maximized { get; set; }

        public override string ToString()
        {
            if (Width <= 0 || Height <= 0)
            {
                return "";
            }
            return $"{Left}, {Top}, {Width} x {Height}" + (Maximized ? ", maximized" : "");
        }
    }
}
