/*
 * Holds connection settings for one Axis camera and derives from Host the MJPEG stream URL, a
 * browser settings URL, and a variant of it with embedded credentials. In each derived URL an IPv6
 * literal is wrapped in square brackets, while names and IPv4 addresses are used as given.
 */
using System;

namespace evdaro.CameraCapture
{
    [Serializable()]
    public class AxisMjpegCameraCaptureSettings : CameraCaptureSettings
    {
        private string host = "";
        public string Url
        {
            get
            {
                // An IPv6 literal needs brackets so that its colons are not read as a port
                // separator in the URL.
                string NoBracket = Host;

                System.Net.IPAddress hostIp = null;
                if (System.Net.IPAddress.TryParse(NoBracket, out hostIp))
                {
                    if (hostIp.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        NoBracket = "[" + NoBracket + "]";
                    }
                }

                // Resolving an absolute path against the base always yields the
                // /axis-cgi/mjpg/video.cgi path on that host.
                return new Uri(new Uri("http://" + NoBracket), "/axis-cgi/mjpg/video.cgi").ToString();
            }
        }

        public string Host
        {
            get
            {
                return host;
            }
            set
            {
                // Every assignment, the constructor's included, goes through GetHostFromFuzzyHost,
                // so Host holds its result rather than the raw input.
                host = evdaro.Communication.Tcp.TcpClientSettings.GetHostFromFuzzyHost(value);
            }
        }

        public string Username { get; set; } = "root";
        public string Password { get; set; } = "system";

        public string UserAgent { get; set; }

        /// <summary>
        /// Used as the HTTP request timeout and as the stream read and write timeouts; zero or less
        /// leaves the request timeout at its default.
        /// </summary>
        public int TimeoutMilliseconds { get; set; }

        public bool UseProxyFromBrowser { get; set; }


        public AxisMjpegCameraCaptureSettings()
        {
            this.Host = "127.0.0.1";
            this.TimeoutMilliseconds = 5000;
            this.UserAgent = "Mozilla/5.0";
            this.UseProxyFromBrowser = false;

        }

        public override string ToString()
        {
            return Host;
        }

        public string Name
        {
            get
            {
                return Url;
            }
        }

        public string SettingsUrl
        {
            get 
            {
                string url = "http://";
                string NoBracket = Host;

                System.Net.IPAddress hostIp = null;
                if (System.Net.IPAddress.TryParse(NoBracket, out hostIp))
                {
                    if (hostIp.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        NoBracket = "[" + NoBracket + "]";
                    }
                }

                url += NoBracket;
                return url;
            }
        }

        /// <summary>
        /// sort of hack because the .net webbrowser doesn't do basic authentication
        /// </summary>
        public string SettingsUrlWithCredentials
        {
            get
            {
                string url = "http://";
               
                // Credentials are embedded only when Username is non-empty; the password follows
                // even if empty, and neither part is escaped.
                if (!string.IsNullOrEmpty(Username))
                {
                    url += Username + ":" + Password + "@";
                }

                string NoBracket = Host;
                System.Net.IPAddress hostIp = null;
                if (System.Net.IPAddress.TryParse(NoBracket, out hostIp))
                {
                    if (hostIp.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        NoBracket = "[" + NoBracket + "]";
                    }
                }


                url += NoBracket;
                return url;
            }
        }




    }
}
