/*
 * Wraps a callback so a decoded frame can be written into a caller's buffer later. TransformTo
 * hands the destination pointer, stride and parameters straight to that callback.
 */
using System;
using evdaro.CameraCapture.H264Decoding;
using evdaro.CameraCapture.H264Decoding.DecodedFrames;

internal class DecodedVideoFrame : IDecodedVideoFrame
{
    private readonly Action<IntPtr, int, TransformParameters> _transformAction;

    public DecodedVideoFrame(Action<IntPtr, int, TransformParameters> transformAction)
    {
        _transformAction = transformAction;
    }

    public void TransformTo(IntPtr frameData, int stride, TransformParameters transformParameters)
    {
        _transformAction(frameData, stride, transformParameters);
    }
}
