using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;

namespace evdaro.Communication.Tcp
{
	/// <summary>
	/// The remote host and port a TCP client layer connects to.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class TcpClientSettings
	{
		public string RemoteHost { get; set; } = "127.0.0.1";

		public int RemotePort { get; set; }

		/// <summary>
		/// The host part of what a user typed or pasted: surrounding blanks, a scheme ("http://"), user info
		/// ("root:pass@"), a path, query or fragment are removed; a port is kept ("cam:8080") except on an IPv6
		/// address, which is returned without brackets so it parses as an IPAddress. Null gives "".
		/// E.g. " http://192.168.0.90/axis-cgi/mjpg/video.cgi " gives "192.168.0.90".
		/// </summary>
		public static string GetHostFromFuzzyHost(string fuzzyHost)
		{
			if (fuzzyHost == null)
				return "";
			string host = fuzzyHost.Trim();

			int scheme = host.IndexOf("://", StringComparison.Ordinal);
			if (scheme >= 0)
				host = host.Substring(scheme + 3);

			int end = host.IndexOfAny(new[] { '/', '?', '#', '\\' });
			if (end >= 0)
				host = host.Substring(0, end);

			int at = host.LastIndexOf('@');
			if (at >= 0)
				host = host.Substring(at + 1);

			if (host.StartsWith("["))
			{
				int close = host.IndexOf(']');
				return close > 0 ? host.Substring(1, close - 1) : host.Substring(1);
			}

			IPAddress address;
			if (IPAddress.TryParse(host, out address) && address.AddressFamily == AddressFamily.InterNetworkV6)
				return address.ToString();

			return host;
		}

		public override string ToString()
		{
			return RemoteHost + ":" + RemotePort;
		}
	}
}
