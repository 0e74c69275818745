/*
 * Builds and owns a native scaler that crops, resizes and converts a decoded frame into one of
 * three output pixel formats. Create works out the source rectangle from the region of interest.
 * It takes the destination size from the target size and scaling policy, then asks the native
 * helper for a scaler. The handle is kept with the final output size and format. Dispose, or the
 * finalizer, removes the native scaler.
 */
using System;
using evdaro.CameraCapture.H264Decoding;

internal class FrameTransform
{
    /// <summary>
    /// Makes a second Dispose call, for example from the finalizer after an explicit Dispose,
    /// return without removing the scaler again.
    /// </summary>
    private bool _isDisposed;

    private FrameTransform(IntPtr transformPtr, int width, int height, PixelFormat pixelFormat)
    {
        Handle = transformPtr;
        Width = width;
        Height = height;
        Format = pixelFormat;
    }

    ~FrameTransform()
    {
        Dispose();
    }

    public IntPtr Handle { get; }

    public int Width { get; }

    public int Height { get; }

    public PixelFormat Format { get; }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        _isDisposed = true;

        FfmpegHelperNative.RemoveVideoScaler(Handle);

        GC.SuppressFinalize(this);
    }

    public static FrameTransform Create(FrameDescriptor frameDescriptor, TransformParameters transformParameters)
    {
        if (frameDescriptor == null)
            throw new ArgumentNullException(nameof(frameDescriptor));
        if (transformParameters == null)
            throw new ArgumentNullException(nameof(transformParameters));

        // Defaults mean the whole source frame at its own size, used when neither a region nor a
        // target size is given.
        int municSrcX = 0;
        int municSrcY = 0;
        int municSrcWidth = frameDescriptor.Width;
        int municSrcHeight = frameDescriptor.Height;
        int municDstWidth = frameDescriptor.Width;
        int municDstHeight = frameDescriptor.Height;

        if (!transformParameters.RegionOfInterest.IsEmpty)
        {
            // RegionOfInterest is in fractions of the frame: on a 1920x1080 frame, Left 0.25 and
            // Width 0.5 give X 480 and width 960, and the casts truncate toward zero.
            municSrcX = (int)(frameDescriptor.Width * transformParameters.RegionOfInterest.Left);
            municSrcY = (int)(frameDescriptor.Height * transformParameters.RegionOfInterest.Top);
            municSrcWidth = (int)(frameDescriptor.Width * transformParameters.RegionOfInterest.Width);
            municSrcHeight = (int)(frameDescriptor.Height * transformParameters.RegionOfInterest.Height);
        }

        if (!transformParameters.TargetFrameSize.IsEmpty)
        {
            municDstWidth = transformParameters.TargetFrameSize.Width;
            municDstHeight = transformParameters.TargetFrameSize.Height;

            ScalingPolicy policy = transformParameters.ScalePolicy;

            // Ratios use the cropped source, so a region of interest changes which policy Auto
            // picks.
            float srcAspectRatio = (float)municSrcWidth / municSrcHeight;
            float dstAspectRatio = (float)municDstWidth / municDstHeight;

            if (policy == ScalingPolicy.Auto)
            {
                const double maxDifference = 0.1;
                // Stretch is chosen when the ratios differ by more than 10% of the source ratio: a
                // 1920x1080 source (1.778) into 640x480 (1.333) differs by 0.444/1.778 = 0.25, so
                // it stretches.
                policy = Math.Abs(srcAspectRatio - dstAspectRatio) / srcAspectRatio > maxDifference
                    ? ScalingPolicy.Stretch
                    : ScalingPolicy.RespectAspectRatio;
            }

            if (policy == ScalingPolicy.RespectAspectRatio)
            {
                // Shrinks one target dimension so the picture fits inside it: 1920x1080 into
                // 1280x1024 has destination ratio 1.25 < 1.778, so height becomes 1080*1280/1920 =
                // 720 in integer arithmetic.
                if (dstAspectRatio < srcAspectRatio)
                    municDstHeight = municSrcHeight * municDstWidth / municSrcWidth;
                else
                    municDstWidth = municSrcWidth * municDstHeight / municSrcHeight;
            }
        }

        PixelFormat targetFormat = transformParameters.TargetFormat;

        ScalerFlags scaleFlags = GetScaleFlags(transformParameters.ScaleQuality);
        FrameFormat pixelFormat = GetFFmpegPixelFormat(targetFormat);

        // The source format comes from the decoded frame; only the destination format is mapped
        // from the requested PixelFormat.
        int errorCode = FfmpegHelperNative.CreateVideoScaler(municSrcX, municSrcY,
            municSrcWidth, municSrcHeight,
            frameDescriptor.Format, municDstWidth, municDstHeight, pixelFormat,
            scaleFlags, out IntPtr swsContextPtr);

        if (errorCode != 0)
            throw new DecoderException("Could not initialize YUV frame transfrom callback");

        // The stored size is the adjusted one, which under RespectAspectRatio can be smaller than
        // TargetFrameSize.
        return new FrameTransform(swsContextPtr, municDstWidth, municDstHeight, targetFormat);
    }

    private static ScalerFlags GetScaleFlags(ScalingQuality scaleQuality)
    {
        switch (scaleQuality)
        {
            case ScalingQuality.Nearest: return ScalerFlags.Nearest;
            case ScalingQuality.Bilinear: return ScalerFlags.Bilinear;
            // FastBilinear maps to the same flags as Bilinear.
            case ScalingQuality.FastBilinear: return ScalerFlags.Bilinear;
            case ScalingQuality.Bicubic: return ScalerFlags.Bicubic;
            default:
                throw new ArgumentOutOfRangeException(nameof(scaleQuality));
        }
    }

    private static FrameFormat GetFFmpegPixelFormat(PixelFormat targetPixelFormat)
    {
        switch (targetPixelFormat)
        {
            case PixelFormat.Bgra32: return FrameFormat.Bgra;
            // Grayscale is produced as single-channel gray, one byte per pixel, matching the 8 bits in
            // GetBitsPerPixel.
            case PixelFormat.Grayscale: return FrameFormat.Gray8;
            case PixelFormat.Bgr24: return FrameFormat.Bgr24;
            default:
                throw new ArgumentOutOfRangeException(nameof(targetPixelFormat));
        }
    }
}
