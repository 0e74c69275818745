/*
 * A decoded frame offers one call that writes it, transformed, into a caller's buffer with a given
 * row stride.
 */
using System;

namespace evdaro.CameraCapture.H264Decoding.DecodedFrames
{
    public interface IDecodedVideoFrame
    {
        void TransformTo(IntPtr buffer, int bufferStride, TransformParameters transformParameters);
    }
}
