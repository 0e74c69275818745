using System.Drawing;

namespace evdaro.CameraCapture.H264Decoding
{
    /// <summary>
    /// What a decoded frame is turned into: the region (fractions of the frame, empty = all), the
    /// target size (empty = the source size), how to fit it, the pixel format and the scaler
    /// quality. Equal parameters share one native scaler, so this is a dictionary key.
    /// </summary>
    public class TransformParameters
    {
        public TransformParameters(RectangleF regionOfInterest, Size targetFrameSize, ScalingPolicy scalePolicy,
            PixelFormat targetFormat, ScalingQuality scaleQuality)
        {
            RegionOfInterest = regionOfInterest;
            TargetFrameSize = targetFrameSize;
            ScalePolicy = scalePolicy;
            TargetFormat = targetFormat;
            ScaleQuality = scaleQuality;
        }

        public RectangleF RegionOfInterest { get; }

        public Size TargetFrameSize { get; }

        public ScalingPolicy ScalePolicy { get; }

        public PixelFormat TargetFormat { get; }

        public ScalingQuality ScaleQuality { get; }

        public override bool Equals(object obj)
        {
            var other = obj as TransformParameters;
            return other != null && RegionOfInterest.Equals(other.RegionOfInterest) &&
                   TargetFrameSize.Equals(other.TargetFrameSize) && ScalePolicy == other.ScalePolicy &&
                   TargetFormat == other.TargetFormat && ScaleQuality == other.ScaleQuality;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = RegionOfInterest.GetHashCode();
                hashCode = (hashCode * 397) ^ TargetFrameSize.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)ScalePolicy;
                hashCode = (hashCode * 397) ^ (int)TargetFormat;
                hashCode = (hashCode * 397) ^ (int)ScaleQuality;
                return hashCode;
            }
        }
    }
}
