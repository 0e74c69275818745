using System;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Polls one JPEG image from an HTTP URL every IntervalMilliseconds and raises it as a frame. Its capture
    /// thread serves MjpegCameraCapture too: it reads frames, and after each pass or failure pauses and reads again.
    /// </summary>
    public class StaticJpegCameraCapture : CameraCapture
    {
        public StaticJpegCameraCaptureSettings Settings { get; set; }

        private Thread backgroundThread;

        public StaticJpegCameraCapture(ISynchronizeInvoke dispatcher, StaticJpegCameraCaptureSettings settings) : base(dispatcher, settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// For subclasses with another settings type. Settings stays null here, and
        /// PauseMilliseconds and ReadFrames both read it.
        /// </summary>
        protected StaticJpegCameraCapture(ISynchronizeInvoke dispatcher, CameraCaptureSettings settings) : base(dispatcher, settings)
        {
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
            // A second Start replaces the running thread, so only one capture thread exists.
            if (IsRunning) Stop();
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });
            // A background thread does not keep the process alive.
            backgroundThread = new Thread(CaptureThread) { IsBackground = true, Name = GetType().Name };
            backgroundThread.Start();
        }

        public override void Stop()
        {
            if (!IsRunning) return;
            // Abort raises ThreadAbortException in CaptureThread, which ends its loop. Join waits
            // at most 3 s, and the field is cleared either way.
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
                    ReadFrames();
                }
                catch (ThreadAbortException)
                {
                    // Leaving the loop ends the thread without a Disconnected report; Stop raises
                    // that itself.
                    break;
                }
                catch (Exception ex)
                {
                    // Any failure is reported as Disconnected, with a 401 turned into the
                    // localized message. The loop then retries after the pause.
                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = MjpegStream.Unauthorized(ex) });
                }
                // The pause follows success and failure alike, so one cycle is the request time
                // plus the interval.
                Thread.Sleep(PauseMilliseconds);
            }
        }

        protected virtual int PauseMilliseconds
        {
            // Thread.Sleep throws for negatives other than -1, and 0 would spin, so at least 1 ms
            // is used.
            get { return Math.Max(Settings.IntervalMilliseconds, 1); }
        }

        protected virtual void ReadFrames()
        {
            using (MemoryStream image = MjpegStream.ReadImage(Settings.Url, Settings.Username, Settings.Password, Settings.TimeoutMilliseconds))
            {
                // The time is taken once the whole image has arrived, before any event.
                Competition.Time timeReceived = Competition.Clock.CurrentTime;
                // Connected is raised for every image received.
                OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connected });
                UpdateFramerate();
                OnBytesForFrameReceived(image, timeReceived);
            }
        }
    }
}
