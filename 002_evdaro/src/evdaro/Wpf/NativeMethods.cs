/*
 * Imports the GDI DeleteObject call, which frees a GDI handle such as a bitmap.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;

namespace evdaro.Wpf
{
    public static class NativeMethods
    {
        [DllImport("gdi32")]
        public static extern int DeleteObject(IntPtr hObject);
    }
}
