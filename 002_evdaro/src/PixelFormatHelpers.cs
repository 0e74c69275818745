/*
 * Computes the byte length of one pixel row for the output formats, padding each row to a multiple
 * of 32 bits.
 */
using System;
using evdaro.CameraCapture.H264Decoding;

internal static class PixelFormatHelpers
{
    private const int _alignment = 32;

    public static int GetStride(int width, PixelFormat pixelFormat)
    {
        int bpp = pixelFormat.GetBitsPerPixel();

        int alignmentMask = _alignment - 1;
        // Bits are rounded up to a multiple of 32 and then divided by 8: width 3 in Bgr24 is 72
        // bits, rounded to 96, giving a stride of 12 bytes.
        return ((width * bpp + alignmentMask) & ~alignmentMask) >> 3;
    }

    public static int GetBitsPerPixel(this PixelFormat pixelFormat)
    {
        switch (pixelFormat)
        {
            case PixelFormat.Grayscale:
                return 8;
            case PixelFormat.Bgr24:
                return 24;
            case PixelFormat.Bgra32:
                return 32;
            default:
                throw new ArgumentOutOfRangeException(nameof(pixelFormat));
        }
    }
}
