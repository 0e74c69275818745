/*
 * Decodes raw video frames through a native decoder and returns frames that convert themselves
 * into caller buffers on demand. When an I-frame carries SPS/PPS bytes that differ from the last
 * ones, DecodeFrame sends them to the decoder first. It then decodes the frame and records its
 * output size and format in MunicTransformedFrame. A change there disposes every cached scaler.
 * The returned frame's callback finds or creates a FrameTransform for the given
 * TransformParameters and scales the decoder's current picture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RtspClientSharp.RawFrames.Video;
using evdaro.CameraCapture.H264Decoding;
using evdaro.CameraCapture.H264Decoding.DecodedFrames;

internal class H264Decoder
{
    /// <summary>
    /// Starts as an unset descriptor, so the first decode that reports a real size and format
    /// replaces it.
    /// </summary>
    internal FrameDescriptor MunicTransformedFrame = new FrameDescriptor(0, 0, FrameFormat.Unknown);

    /// <summary>
    /// Scalers are cached by TransformParameters equality and match only the current
    /// MunicTransformedFrame, which is why they are cleared when it changes.
    /// </summary>
    private readonly Dictionary<TransformParameters, FrameTransform> _imageTransforms =
        new Dictionary<TransformParameters, FrameTransform>();

    private readonly IntPtr _ffmpegFramePtr;
    private readonly VideoCodec _decoder;
    private bool _isDisposed;
    /// <summary>
    /// Last SPS/PPS bytes sent to the decoder; comparing against them means extradata is only reset
    /// when the bytes actually change.
    /// </summary>
    private byte[] _spsPpsData = new byte[0];

    private H264Decoder(VideoCodec decoder, IntPtr ffmpegFramePtr)
    {
        _decoder = decoder;
        _ffmpegFramePtr = ffmpegFramePtr;
    }

    ~H264Decoder()
    {
        Dispose();
    }

    public static H264Decoder Open(VideoCodec decoder)
    {
        int errCode = FfmpegHelperNative.CreateVideoDecoder(decoder, out IntPtr ffmpegFramePtr);

        if (errCode != 0)
            throw new DecoderException($"Could not initialize frame for {decoder} decoder. Error code: {errCode}");

        return new H264Decoder(decoder, ffmpegFramePtr);
    }

    public unsafe IDecodedVideoFrame DecodeFrame(RawVideoFrame rawFrame)
    {
        // The pin on the frame buffer lasts only until DecodeFrame returns; the returned callback
        // works from the decoder handle, not from this buffer.
        fixed (byte* frameDataPtr = &rawFrame.FrameSegment.Array[rawFrame.FrameSegment.Offset])
        {
            if (rawFrame is RawH264IFrame rawH264IFrame)
            {
                if (rawH264IFrame.SpsPpsSegment.Array != null &&
                    !_spsPpsData.SequenceEqual(rawH264IFrame.SpsPpsSegment))
                {
                    // The buffer is reused when the length matches and reallocated only when it
                    // differs.
                    if (_spsPpsData.Length != rawH264IFrame.SpsPpsSegment.Count)
                        _spsPpsData = new byte[rawH264IFrame.SpsPpsSegment.Count];
                    Buffer.BlockCopy(rawH264IFrame.SpsPpsSegment.Array, rawH264IFrame.SpsPpsSegment.Offset, _spsPpsData, 0, rawH264IFrame.SpsPpsSegment.Count);

                    fixed (byte* spsPpsData = &_spsPpsData[0])
                    {
                        int spsErrCode =
                            FfmpegHelperNative.SetVideoDecoderExtradata(_ffmpegFramePtr, (IntPtr) spsPpsData, _spsPpsData.Length);

                        if (spsErrCode != 0)
                            throw new DecoderException($"Could not decode sps/pps data for {_decoder} decoder. Error code: {spsErrCode}");
                    }
                }
            }

            int errCode = FfmpegHelperNative.DecodeVideoFrame(_ffmpegFramePtr, (IntPtr)frameDataPtr, rawFrame.FrameSegment.Count,
                out int width, out int height, out FrameFormat pixelFormat);

            // A decode error gives null instead of an exception, so callers must check the result.
            if (errCode != 0)
                return null;

            if (MunicTransformedFrame.Width != width ||
                MunicTransformedFrame.Height != height ||
                MunicTransformedFrame.Format != pixelFormat)
            {
                MunicTransformedFrame = new FrameDescriptor(width, height, pixelFormat);

                ClearImageTransforms();
            }

            // The callback captures the decoder handle rather than picture data, so running it
            // after another DecodeFrame converts the newer picture.
            return new DecodedVideoFrame((transformPtr, stride, transformParameters) =>
            {
                if (!_imageTransforms.TryGetValue(transformParameters, out var imageTransform))
                {
                    imageTransform = FrameTransform.Create(MunicTransformedFrame, transformParameters);
                    _imageTransforms.Add(transformParameters, imageTransform);
                }

                // This assigns the captured outer errCode variable rather than a new local.
                errCode = FfmpegHelperNative.ScaleDecodedVideoFrame(_ffmpegFramePtr, imageTransform.Handle, transformPtr,
                    stride);

                if (errCode != 0)
                    throw new DecoderException(
                        $"Could not transfrom frame with {_decoder} decoder. Error code: {errCode}");
            });
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        _isDisposed = true;

        // The decoder is removed before the cached scalers are disposed.
        FfmpegHelperNative.RemoveVideoDecoder(_ffmpegFramePtr);
        ClearImageTransforms();

        GC.SuppressFinalize(this);
    }

    private void ClearImageTransforms()
    {
        foreach (FrameTransform imageTransform in _imageTransforms.Values)
            imageTransform.Dispose();
        _imageTransforms.Clear();
    }
}
