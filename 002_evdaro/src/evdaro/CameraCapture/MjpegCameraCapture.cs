using System.ComponentModel;
using System.IO;
using System.Net;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Reads an MJPEG stream over HTTP on the capture thread of StaticJpegCameraCapture and raises one frame per
    /// JPEG part; reconnects 10 s after a failure.
    /// </summary>
    public class MjpegCameraCapture : StaticJpegCameraCapture
    {
        public new MjpegCameraCaptureSettings Settings { get; set; }

        public MjpegCameraCapture(ISynchronizeInvoke dispatcher, MjpegCameraCaptureSettings settings) : base(dispatcher, settings)
        {
            Settings = settings;
        }

        public override string ToString()
        {
            return "MJPEG: " + Settings;
        }

        protected override int PauseMilliseconds
        {
            get { return 10000; }
        }

        protected override void ReadFrames()
        {
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });
            HttpWebRequest request = MjpegStream.CreateRequest(Settings.Url, Settings.Username, Settings.Password, Settings.TimeoutMilliseconds);
            request.UserAgent = Settings.UserAgent;
            using (WebResponse response = request.GetResponse())
            {
                byte[] boundary = MjpegStream.GetBoundary(response.ContentType);
                Stream stream = response.GetResponseStream();
                stream.ReadTimeout = Settings.TimeoutMilliseconds;
                OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connected });
                MjpegStream.ReadFrames(stream, boundary, frame =>
                {
                    UpdateFramerate();
                    OnBytesForFrameReceived(frame, Competition.Clock.CurrentTime);
                });
            }
        }
    }
}
