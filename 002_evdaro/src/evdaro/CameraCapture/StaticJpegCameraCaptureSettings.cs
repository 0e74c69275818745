using System;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// A camera polled for one JPEG image at a time over HTTP.
    /// </summary>
    [Serializable]
    public class StaticJpegCameraCaptureSettings : CameraCaptureSettings
    {
        /// <summary>
        /// Axis selects the fixed single-image path; Custom uses CustomPath.
        /// </summary>
        public enum StaticJpegCameraTypes
        {
            Axis,
            Custom
        }

        public StaticJpegCameraTypes CameraType { get; set; }
        public string Host { get; set; } = "127.0.0.1";
        public string CustomPath { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int TimeoutMilliseconds { get; set; } = 5000;
        /// <summary>
        /// Pause between the end of one request and the start of the next. Values below 1 act as 1
        /// ms.
        /// </summary>
        public int IntervalMilliseconds { get; set; } = 1000;

        public string Url
        {
            // Shares BuildUrl, so host URLs and IPv6 literals are handled as for MJPEG.
            get { return MjpegCameraCaptureSettings.BuildUrl(Host, CameraType == StaticJpegCameraTypes.Axis ? "/axis-cgi/jpg/image.cgi" : CustomPath); }
        }

        public string Name
        {
            get { return Url; }
        }

        public override string ToString()
        {
            return CameraType + ", " + Host;
        }
    }
}
