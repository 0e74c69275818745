using System;
using evdaro.Assorted;
using evdaro.Competition;

namespace evdaro.CameraCapture
{
	[Serializable]
	public class AircamCameraCaptureSettings : CameraCaptureSettings
	{
		public string CustomPath { get; set; }

		public Uri BaseUrl
		{
			get
			{
				string host = Host;

				// add square brackets around IPv6 addresses
				if (System.Net.IPAddress.TryParse(host, out var ipAddress) && ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
				{
					host = "[" + host + "]";
				}

				return new Uri($"http://{host}");
			}
		}

		public string Url
		{
			get { return new Uri(this.BaseUrl, CustomPath).ToString(); }
		}

		public string Host { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		public string UserAgent { get; set; }

		public int TimeoutMilliseconds { get; set; }

		/// <summary>
		/// The defaults point at the local machine with a 5000 ms timeout.
		/// </summary>
		public AircamCameraCaptureSettings()
		{
			this.Host = "127.0.0.1";
			this.TimeoutMilliseconds = 5000;
			this.UserAgent = "Mozilla/5.0";
		}

		public override string ToString()
		{
			return Host;
		}

		public string Name
		{
			get { return this.Url; }
		}

		public string SettingsUrl
		{
			get
			{
				string url = "http://";

				string host = Host;

				// add square brackets around IPv6 addresses
				if (System.Net.IPAddress.TryParse(host, out var ipAddress) && ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
				{
					host = "[" + host + "]";
				}
				url += host;

				return url;
			}
		}
	}
}
