using System;
using System.Runtime.InteropServices;

namespace evdaro.ApiCodepack
{
    /// <summary>
    /// Helpers the TaskDialog path of MessageBox needs.
    /// </summary>
    public static class ApiCodepack
    {
        /// <summary>
        /// True on Windows Vista (NT 6.0) or later, where TaskDialog is available.
        /// </summary>
        public static bool RunningOnVista
        {
            get { return System.Environment.OSVersion.Platform == PlatformID.Win32NT && System.Environment.OSVersion.Version.Major >= 6; }
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetActiveWindow();
    }
}
