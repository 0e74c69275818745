using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AForge.Vision.Motion;
using evdaro.CameraCapture;
using evdaro.CameraCapture.H264Decoding;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests
{
	/// <summary>
	/// The capture classes derive from a base that holds WPF types (not loadable under Mono), so the
	/// MJPEG and static JPEG jobs are tested through the WPF-free MjpegStream they use.
	/// </summary>
	[TestClass]
	public class CameraCaptureTests
	{
		static byte[] Jpeg(Color color)
		{
			using (var bitmap = new Bitmap(8, 8))
			using (var stream = new MemoryStream())
			{
				using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
				bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
				return stream.ToArray();
			}
		}

		static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

		/// <summary>A fake camera on 127.0.0.1: one connection, answered with the header and body parts given.</summary>
		static int Serve(string header, byte[][] body, List<string> requestLines)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// A background thread, so a server that is never connected to cannot keep the test
			// process alive.
			new Thread(() =>
			{
				using (var client = listener.AcceptTcpClient())
				using (var stream = client.GetStream())
				{
					var reader = new StreamReader(stream, Encoding.ASCII);
					requestLines.Add(reader.ReadLine());
					// Skips the request headers up to the blank line; null at the end of the
					// stream also stops it.
					while (!string.IsNullOrEmpty(reader.ReadLine())) { }
					byte[] head = Ascii(header);
					stream.Write(head, 0, head.Length);
					// Flush and a short pause between parts make them arrive in separate reads, so
					// frames split across reads are exercised.
					foreach (var part in body) { stream.Write(part, 0, part.Length); stream.Flush(); Thread.Sleep(20); }
				}
				listener.Stop();
			}) { IsBackground = true }.Start();
			// The listener was started before this returns, so the client's connect waits in the
			// backlog until the thread accepts it.
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		[TestMethod]
		public void EachCameraKindsSettingsGiveTheUrlTheCaptureOpens()
		{
			// IPv6 addresses are put in brackets in the URL.
			Assert.AreEqual("http://[::1]/axis-cgi/mjpg/video.cgi", new AxisMjpegCameraCaptureSettings { Host = "::1" }.Url);
			// A password without a user name gives the user root.
			Assert.AreEqual("http://root:pw@10.0.0.9", new AxisMjpegCameraCaptureSettings { Host = "10.0.0.9", Password = "pw" }.SettingsUrlWithCredentials);
			Assert.AreEqual("rtsp://[fe80::1]:554/axis-media/media.amp", new H264CameraCaptureSettings { Host = "fe80::1" }.Url);
			Assert.AreEqual("rtsp://10.0.0.9:554/Streaming/Channels/101", new H264CameraCaptureSettings { Host = "10.0.0.9", CameraType = H264CameraCaptureSettings.H264CameraTypes.Hikvision }.Url);
			// Custom keeps the scheme, host and port from Host and replaces its path with
			// CustomPath.
			Assert.AreEqual("rtsp://cam:8554/live/1", new H264CameraCaptureSettings { Host = "rtsp://cam:8554/x", CustomPath = "/live/1", CameraType = H264CameraCaptureSettings.H264CameraTypes.Custom }.Url);
			// A CustomPath without a leading slash gets one.
			Assert.AreEqual("http://[::1]/jpg/image.jpg", new AircamCameraCaptureSettings { Host = "::1", CustomPath = "jpg/image.jpg" }.Url);
			Assert.AreEqual("http://[::1]/axis-cgi/mjpg/video.cgi", new MjpegCameraCaptureSettings { Host = "::1" }.Url);
			Assert.AreEqual("http://cam:8080/video", new MjpegCameraCaptureSettings { Host = "cam:8080", CustomPath = "/video", CameraType = MjpegCameraCaptureSettings.MjpegCameraTypes.Custom }.Url);
			Assert.AreEqual("http://[::1]", new MjpegCameraCaptureSettings { Host = "::1" }.SettingsUrl);
			Assert.AreEqual("http://10.0.0.9/axis-cgi/jpg/image.cgi", new StaticJpegCameraCaptureSettings { Host = "10.0.0.9" }.Url);
		}

		[TestMethod]
		public void MjpegStreamFromAFakeCameraIsSplitIntoItsJpegs()
		{
			byte[] red = Jpeg(Color.Red), blue = Jpeg(Color.Blue);
			var requests = new List<string>();
			// the first part is cut in two writes; the server's boundary carries its own dashes
			int port = Serve("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=\"--cam\"\r\n\r\n", new[] {
				Ascii("----cam\r\nContent-Type: image/jpeg\r\n\r\n"), red,
				Ascii("\r\n----cam\r\nContent-Type: image/jpeg\r\n\r\n"), blue, Ascii("\r\n----cam\r\n") }, requests);
			var settings = new MjpegCameraCaptureSettings { Host = "127.0.0.1:" + port };

			var frames = new List<byte[]>();
			HttpWebRequest request = MjpegStream.CreateRequest(settings.Url, null, null, 5000);
			using (WebResponse response = request.GetResponse())
			{
				byte[] boundary = MjpegStream.GetBoundary(response.ContentType);
				// ReadFrames throws once the server closes the stream; the two frames read before
				// that are kept.
				Assert.ThrowsExactly<Exception>(() => MjpegStream.ReadFrames(response.GetResponseStream(), boundary, f => frames.Add(f.ToArray())));
			}

			Assert.AreEqual("GET /axis-cgi/mjpg/video.cgi HTTP/1.1", requests[0]);
			Assert.AreEqual(2, frames.Count);
			CollectionAssert.AreEqual(red, frames[0]);
			CollectionAssert.AreEqual(blue, frames[1]);
		}

		[TestMethod]
		public void AnAnswerThatIsNoMultipartStreamIsRefused()
		{
			Assert.ThrowsExactly<Exception>(() => MjpegStream.GetBoundary("image/jpeg"));
			Assert.ThrowsExactly<Exception>(() => MjpegStream.GetBoundary("multipart/x-mixed-replace"));
			Assert.ThrowsExactly<Exception>(() => MjpegStream.GetBoundary(null));
			// The boundary value stops at the next semicolon, and the parameters after it are
			// ignored.
			CollectionAssert.AreEqual(Ascii("myboundary"), MjpegStream.GetBoundary("multipart/x-mixed-replace;boundary=myboundary; charset=x"));
		}

		[TestMethod]
		public void StaticJpegIsPolledFromTheSettingsUrl()
		{
			byte[] red = Jpeg(Color.Red);
			var requests = new List<string>();
			int port = Serve("HTTP/1.0 200 OK\r\nContent-Type: image/jpeg\r\n\r\n", new[] { red }, requests);
			var settings = new StaticJpegCameraCaptureSettings { Host = "127.0.0.1:" + port };

			using (MemoryStream image = MjpegStream.ReadImage(settings.Url, settings.Username, settings.Password, settings.TimeoutMilliseconds))
				CollectionAssert.AreEqual(red, image.ToArray());
			Assert.AreEqual("GET /axis-cgi/jpg/image.cgi HTTP/1.1", requests[0]);
		}

		[TestMethod]
		public void MotionDetectorGivesZeroForEqualFramesAndMoreForAChangedOne()
		{
			var detector = new MotionDetector(new SimpleBackgroundModelingDetector());
			using (var black = new Bitmap(10, 10))
			using (var changed = new Bitmap(10, 10))
			{
				using (var g = Graphics.FromImage(black)) g.Clear(Color.Black);
				using (var g = Graphics.FromImage(changed)) { g.Clear(Color.Black); g.FillRectangle(Brushes.White, 0, 0, 5, 10); }
				// The first frame only sets the background, and an equal second frame gives 0.
				Assert.AreEqual(0f, detector.ProcessFrame(black));
				Assert.AreEqual(0f, detector.ProcessFrame(black));
				// The white left half is 5 × 10 = 50 of the 100 pixels. Each is 255 grey levels
				// off, above the threshold of 15, so 50/100 = 0.5.
				Assert.AreEqual(0.5f, detector.ProcessFrame(changed), 0.01f);
			}
		}

		[TestMethod]
		public void EqualTransformParametersShareOneScalerAndAnyChangeGetsAnother()
		{
			Func<Size, ScalingQuality, TransformParameters> make = (size, quality) =>
				new TransformParameters(RectangleF.Empty, size, ScalingPolicy.Stretch, PixelFormat.Bgr24, quality);
			// Lookups work only if TransformParameters compares by value in Equals and
			// GetHashCode.
			var scalers = new Dictionary<TransformParameters, int> { { make(new Size(640, 480), ScalingQuality.Bicubic), 1 } };

			Assert.IsTrue(scalers.ContainsKey(make(new Size(640, 480), ScalingQuality.Bicubic)));
			Assert.IsFalse(scalers.ContainsKey(make(new Size(640, 360), ScalingQuality.Bicubic)));
			Assert.IsFalse(scalers.ContainsKey(make(new Size(640, 480), ScalingQuality.Bilinear)));
		}

		[TestMethod]
		public void AxisExposureTimesAreWholeMicrosecondsAsTheCameraReportsThem()
		{
			// The argument is the n in 1/n s. 1/6 s = 166666.7 µs and 1/37000 s = 27.03 µs, both
			// cut to whole microseconds.
			Assert.AreEqual("166666", ExposureTime.ToMicroseconds(6));
			Assert.AreEqual("27", ExposureTime.ToMicroseconds(37000));
		}
	}
}
