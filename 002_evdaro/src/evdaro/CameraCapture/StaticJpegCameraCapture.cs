using System;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Polls one JPEG image from an HTTP URL every IntervalMilliseconds and raises it as a frame.
    /// </summary>
    public class StaticJpegCameraCapture : CameraCapture
    {
        public StaticJpegCameraCaptureSettings Settings { get; set; }

        private Thread backgroundThread;

        public StaticJpegCameraCapture(ISynchronizeInvoke dispatcher, StaticJpegCameraCaptureSettings settings) : base(dispatcher, settings)
        {
            Settings = settings;
        }

        public override string ToString()
        {
            return "Static JPEG: " + Settings;
        }

        public override bool IsRunning
        {
            get { return backgroundThread != null; }
        }

        public override void Start()
        {
            if (IsRunning) Stop();
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });
            backgroundThread = new Thread(PollThread) { IsBackground = true, Name = "StaticJpeg" };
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

        private void PollThread()
        {
            while (true)
            {
                try
                {
                    PollOnce();
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = MjpegStream.Unauthorized(ex) });
                }
                Thread.Sleep(Math.Max(Settings.IntervalMilliseconds, 1));
            }
        }

        private void PollOnce()
        {
            using (MemoryStream image = MjpegStream.ReadImage(Settings.Url, Settings.Username, Settings.Password, Settings.TimeoutMilliseconds))
            {
                Competition.Time timeReceived = Competition.Clock.CurrentTime;
                OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connected });
                UpdateFramerate();
                OnBytesForFrameReceived(image, timeReceived);
            }
        }
    }
}
