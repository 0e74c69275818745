using System;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Any camera that sends an MJPEG stream (multipart/x-mixed-replace) over HTTP: an Axis path or
    /// a custom path on the host.
    /// </summary>
    [Serializable]
    public class MjpegCameraCaptureSettings : CameraCaptureSettings
    {
        public enum MjpegCameraTypes
        {
            Axis,
            Custom
        }

        public MjpegCameraTypes CameraType { get; set; }
        public string Host { get; set; } = "127.0.0.1";
        public string CustomPath { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string UserAgent { get; set; } = "Mozilla/5.0";
        public int TimeoutMilliseconds { get; set; } = 5000;

        public string Url
        {
            get { return BuildUrl(Host, CameraType == MjpegCameraTypes.Axis ? "/axis-cgi/mjpg/video.cgi" : CustomPath); }
        }

        public string SettingsUrl
        {
            get { return BuildUrl(Host, "").TrimEnd('/'); }
        }

        public string Name
        {
            get { return Url; }
        }

        public override string ToString()
        {
            return CameraType + ", " + Host;
        }

        /// <summary>
        /// A host given as a URL is taken as it is; an IPv6 literal is put in brackets.
        /// </summary>
        internal static string BuildUrl(string host, string path)
        {
            if (!host.Contains("//"))
            {
                if (System.Net.IPAddress.TryParse(host, out var ip) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    host = "[" + host + "]";
                host = "http://" + host;
            }
            return new Uri(new Uri(host), path ?? "").ToString();
        }
    }
}
