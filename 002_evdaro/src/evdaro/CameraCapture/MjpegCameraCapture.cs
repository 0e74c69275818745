using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Reads an MJPEG stream over HTTP on a background thread and raises one frame per JPEG part;
    /// reconnects 10 s after a failure.
    /// </summary>
    public class MjpegCameraCapture : CameraCapture
    {
        public MjpegCameraCaptureSettings Settings { get; set; }

        private Thread backgroundThread;

        public MjpegCameraCapture(ISynchronizeInvoke dispatcher, MjpegCameraCaptureSettings settings) : base(dispatcher, settings)
        {
            Settings = settings;
        }

        public override string ToString()
        {
            return "MJPEG: " + Settings;
        }

        public override bool IsRunning
        {
            get { return backgroundThread != null; }
        }

        public override void Start()
        {
            if (IsRunning) Stop();
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });
            backgroundThread = new Thread(CaptureThread) { IsBackground = true, Name = "MJPEG" };
            backgroundThread.Start();
        }

        public override void Stop()
        {
            if (!IsRunning) return;
            backgroundThread.Abort();
            backgroundThread.Join(TimeSpan.FromSeconds(3));
            backgroundThread = null;
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected });
        }

        private void CaptureThread()
        {
            while (true)
            {
                try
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
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = MjpegStream.Unauthorized(ex) });
                }
                Thread.Sleep(10000);
            }
        }
    }
}
