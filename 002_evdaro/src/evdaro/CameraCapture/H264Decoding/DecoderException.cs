using System;

namespace evdaro.CameraCapture.H264Decoding
{
    /// <summary>
    /// The native decoder or scaler returned an error code.
    /// </summary>
    public class DecoderException : Exception
    {
        public DecoderException(string message) : base(message)
        {
        }
    }
}
