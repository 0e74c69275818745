/*
 * Serializable camera settings that turn a camera type and host into the stream URL the capture
 * connects to, plus a plain HTTP address for the device. Url builds a fixed RTSP path on port 554
 * for Axis and Hikvision and resolves CustomPath against the host for Custom, while SettingsUrl
 * and Url share the same IPv6 bracketing of the host.
 */
using System;
using System.Linq;

namespace evdaro.CameraCapture
{
    [Serializable]
    public class H264CameraCaptureSettings : CameraCaptureSettings
    {
        public enum H264CameraTypes
        {
            Axis,
            Custom,
            Hikvision
        }


        public H264CameraTypes CameraType { get; set; }

        public string CustomPath { get; set; }

        public string Url
        {
            get
            {
                string host = Host;

                System.Net.IPAddress ip;

                if (System.Net.IPAddress.TryParse(host, out ip))
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        host = '[' + host + ']';
                    }
                }

                Uri result;

                switch (CameraType)
                {
                    case H264CameraTypes.Axis:
                        result = new Uri("rtsp://" + host + ":554/axis-media/media.amp");
                        break;
                    case H264CameraTypes.Hikvision:
                        result = new Uri("rtsp://" + host + ":554/Streaming/Channels/101");
                        break;
                    case H264CameraTypes.Custom:
                        if (host.Contains("//"))
                        {
                            result = new Uri(host);
                        }
                        else
                        {
                            result = new Uri("http://" + host);
                        }
                        result = new Uri(result, this.CustomPath);
                        break;
                    default:
                        // Reached only for CameraType values outside the enum's named members,
                        // such as a cast integer.
                        throw new NotSupportedException();
                }

                return result.ToString();
            }
        }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Host { get; set; } = "127.0.0.1";

        public int TimeoutMilliseconds { get; set; } = 5000;

        public H264CameraCaptureSettings()
        {
        }

        public override string ToString()
        {
            return this.CameraType.ToString() + ", " + this.Host;
        }

        /// <summary>
        /// Reading Name computes Url, so it throws in the same cases Url does.
        /// </summary>
        public string Name
        {
            get
            {
                return this.Url;
            }
        }

        /// <summary>
        /// Only scheme and host, bracketed when it is an IPv6 literal, with no port or path.
        /// </summary>
        public string SettingsUrl
        {
            get
            {
                var result = "http://";

                string host = Host;

                System.Net.IPAddress ip;

                if (System.Net.IPAddress.TryParse(host, out ip))
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        host = '[' + host + ']';
                    }
                }

                result += host;

                return result;
            }
        }
    }
}
