/*
 * Declares the pixel layouts, scaling quality levels and scaling policies used by the H.264
 * decoding code.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

using WinForms = System.Windows.Forms;

using evdaro.CameraCapture.H264Decoding.DecodedFrames;

namespace evdaro.CameraCapture.H264Decoding
{
    /// <summary>
    /// None of these enums sets values, so members are numbered from 0 in declaration order, for
    /// example Grayscale 0 and Bgra32 2, and reordering them changes their numbers.
    /// </summary>
    public enum PixelFormat
    {
        Grayscale,
        Bgr24,
        Bgra32
    }

    public enum ScalingQuality
    {
        Nearest,
        Bilinear,
        FastBilinear,
        Bicubic
    }

    public enum ScalingPolicy
    {
        Auto,
        Stretch,
        RespectAspectRatio
    }
}
