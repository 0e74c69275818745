/*
 * Turns encoded frame bytes from a camera source into frame events for subscribers. Subclasses
 * implement Start, Stop and IsRunning, call UpdateFramerate per frame and pass each frame's bytes
 * to OnBytesForFrameReceived. That method decodes a throttled WPF preview image and, when asked, a
 * GDI+ Bitmap, then hands everything to OnFrameCaptured, which adds sequence number, framerate and
 * motion level before raising FrameCaptured. Events are marshalled through the dispatcher given at
 * construction, and connection-state events are filtered so repeats are not raised twice.
 * BaseSettings is read on every frame.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using evdaro.Assorted;
using evdaro.Competition;
using evdaro.CameraCapture;
using AForge.Vision.Motion;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Serializable options that choose which image forms are decoded per frame, whether motion is
    /// measured and how often a preview image is rebuilt.
    /// </summary>
    [Serializable()]
    public class CameraCaptureSettings
    {
        public bool GenerateBitmap { get; set; }
        public bool GenerateBitmapSource { get; set; }
        public bool EnableMotionDetection { get; set; }
        public double MotionDetectionTriggerLevel { get; set; }
        public double PreviewImageIntervalMilliseconds { get; set; }
        public bool FlipY { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Defaults decode only the WPF preview image, at most once per 100 ms, with motion
        /// detection off.
        /// </summary>
        public CameraCaptureSettings()
        {
            GenerateBitmap = false;
            GenerateBitmapSource = true;
            EnableMotionDetection = false;
            MotionDetectionTriggerLevel = 0.5;
            FlipY = false;
            PreviewImageIntervalMilliseconds = 100;
        }
    }

    /// <summary>
    /// Carries a channel name, a timestamp and the Flanke flag, built by OnTimeReceived.
    /// </summary>
    public class TimeReceivedEventArgs : EventArgs
    {
        private string _Channel;

        public string Channel
        {
            get { return _Channel; }
            set { _Channel = value; }
        }
        private bool _Flanke;

        public bool Flanke
        {
            get { return _Flanke; }
            set { _Flanke = value; }
        }
        private Time _Timestamp;

        public Time Timestamp
        {
            get { return _Timestamp; }
            set { _Timestamp = value; }
        }
    }

    /// <summary>
    /// Subclasses own the device connection; this base turns their byte streams into events.
    /// </summary>
    public abstract class CameraCapture
    {
        public abstract void Start();
        public abstract void Stop();
        public abstract bool IsRunning { get; }

        /// <summary>
        /// MinValue makes the first frame exceed any preview interval, so the first frame always
        /// gets a preview image.
        /// </summary>
        DateTime lastPreviewImageTime = DateTime.MinValue;

        /// <summary>
        /// Used by OnFrameCaptured and OnConnectionStateChanged to run handlers on the dispatcher's
        /// thread when the caller is on another thread.
        /// </summary>
        protected ISynchronizeInvoke dispatcher = null;

        CameraCaptureSettings baseSettings = null;
        public CameraCaptureSettings BaseSettings
        {
            get { return baseSettings; }
            set { baseSettings = value; }
        }

        FrameCapturedEventArgs lastCapturedFrame = null;
        public FrameCapturedEventArgs LastCapturedFrame
        {
            get { return lastCapturedFrame; }
            set { lastCapturedFrame = value; }
        }

        public CameraCapture(ISynchronizeInvoke dispatcher, CameraCaptureSettings settings)
        { 
            this.dispatcher = dispatcher;
            BaseSettings = settings;
        }

        public event EventHandler<FrameCapturedEventArgs> FrameCaptured;
        /// <summary>
        /// A nonzero SequenceNr set by the caller is kept; otherwise the shared counter is
        /// incremented, e.g. counter 41 gives the frame 42. The frame is stored as
        /// LastCapturedFrame even when nobody subscribes.
        /// </summary>
        public void OnFrameCaptured(FrameCapturedEventArgs e)
        {
            e.SequenceNr = (e.SequenceNr != 0) ? e.SequenceNr : (++sequenceNr % int.MaxValue);
            e.Framerate = Framerate;
            this.LastCapturedFrame = e;
            EventHandler<FrameCapturedEventArgs> handler = FrameCaptured;
            if (handler == null) return;
            e.Framerate = Framerate;
            // Motion is measured only when a handler exists, so the detector's background model
            // advances only on frames that have subscribers.
            e.MotionLevel = CalcMotionLevel(e);
            // Invoke blocks the capturing thread until the handler has finished on the dispatcher
            // thread.
            if (dispatcher.InvokeRequired)
            {
                dispatcher.Invoke(handler, new object[] { this, e });
            }
            else
            {
                handler(this, e);
            }
        }

        ConnectionStateChangedEventArgs lastConnectionStateChanged = null;
        public ConnectionStateChangedEventArgs LastConnectionStateChanged
        {
            get { return lastConnectionStateChanged; }
            set { lastConnectionStateChanged = value; }
        }
       
        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        protected void OnConnectionStateChanged(ConnectionStateChangedEventArgs e)
        {
            // Same state plus the same exception reference counts as a repeat and is dropped; e.g.
            // a second Connected with no exception raises nothing.
            if ((LastConnectionStateChanged != null) && (LastConnectionStateChanged.ConnectionState == e.ConnectionState))
                if (LastConnectionStateChanged.Exception == e.Exception) return;

            LastConnectionStateChanged = e;
            EventHandler<ConnectionStateChangedEventArgs> handler = ConnectionStateChanged;
            if (handler == null) return;

            if (dispatcher.InvokeRequired)
            {
                dispatcher.Invoke(handler, new object[] { this, e });
            }
            else
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Counter shared with OnFrameCaptured; setting it changes where automatic numbering
        /// continues.
        /// </summary>
        int sequenceNr = 0;
        public int SequenceNr
        {
            get { return sequenceNr; }
            set { sequenceNr = value; }
        }

        /// <summary>
        /// A null stream still raises FrameCaptured, with no bytes or bitmap and the last cached
        /// preview image.
        /// </summary>
        protected void OnBytesForFrameReceived(MemoryStream memoryStream, Time timeReceived = null)
        {
            Bitmap bm = null;
            byte[] bytes = null;
            if (memoryStream != null)
            {
                // ToArray copies the whole buffer regardless of the stream position.
                bytes = memoryStream.ToArray();
                // should we create a new preview image?
                if (Math.Abs(DateTime.Now.Subtract(lastPreviewImageTime).TotalMilliseconds) > this.BaseSettings.PreviewImageIntervalMilliseconds)
                {
                    // Between rebuilds frames reuse the cached preview; at 100 ms and about 30
                    // fps, roughly every fourth frame gets a new one.
                    if (this.BaseSettings.GenerateBitmapSource)
                    {
                        // The stream may sit at its end after being written, so it is rewound
                        // before decoding.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        try
                        {
                            BitmapImage image = new BitmapImage();
                            image.BeginInit();
                            image.StreamSource = memoryStream;
                            // OnLoad reads all pixels during EndInit so the image no longer needs
                            // the stream, and Freeze lets other threads use it.
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.EndInit();
                            image.Freeze();
                            bitmapSource = image;
                            // A successful decode reports Connected; the repeat filter drops this
                            // after the first one.
                            OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connected });
                        }
                        catch (Exception ex)
                        {
                            // not really disconnected, but some corruption in the data received
                            OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = ex, ExceptionOnParsingBytes = true});
                        }
                    }

                    // The timer is reset even if decoding failed or the preview is disabled, so
                    // the next attempt waits a full interval.
                    lastPreviewImageTime = DateTime.Now;
                }

                // should we generate a bitmap?
                if ((this.BaseSettings.GenerateBitmap) || (this.BaseSettings.EnableMotionDetection))
                {
                    // Motion detection also needs the GDI+ Bitmap, since CalcMotionLevel reads
                    // only e.Bitmap.
                    try
                    {
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        // Copying into a new Bitmap lets the Image read from the stream be
                        // disposed at once.
                        using (Image img = Image.FromStream(memoryStream))
                            bm = new Bitmap(img);
                    }
                    catch (Exception ex)
                    {
                        // not really disconnected, but some corruption in the data received
                        OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = ex, ExceptionOnParsingBytes = true});
                    }
                }
            }

            // BitmapSource is the cached field, so frames between rebuilds carry the previous
            // preview.
            OnFrameCaptured(new FrameCapturedEventArgs() { Bitmap = bm, BitmapSource = bitmapSource, Bytes = bytes, TimeReceived = timeReceived });
        }

        /// <summary>
        /// The first call finds the stopwatch stopped and publishes 1; later frames are counted
        /// until one arrives with at least a second elapsed, and that count, including the current
        /// frame, becomes Framerate.
        /// </summary>
        protected void UpdateFramerate()
        {
            FramesReceived++;
            framesInLastSecond++;
            if ((!watch.IsRunning) || (watch.Elapsed.Seconds >= 1))
            {
                Framerate = framesInLastSecond;
                framesInLastSecond = 0;
                watch.Restart();
            }
        }

        /// <summary>
        /// Cached between preview rebuilds and reused by every frame in between.
        /// </summary>
        BitmapSource bitmapSource = null; // last captured BitmapSource

        /// <summary>
        /// Running total since construction, increased only by UpdateFramerate.
        /// </summary>
        public int FramesReceived = 0;
        public int Framerate = 0;
        int framesInLastSecond = 0;
        System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// One detector per capture, so its background model persists across frames.
        /// </summary>
        MotionDetector motionDetector = new MotionDetector(new SimpleBackgroundModelingDetector());

        /// <summary>
        /// Returns 0 when detection is off or the frame has no Bitmap; otherwise the detector gets
        /// a copy that is disposed afterwards, not the Bitmap handlers receive.
        /// </summary>
        float CalcMotionLevel(FrameCapturedEventArgs a)
        {
            if (this.BaseSettings.EnableMotionDetection)
            {
                if (a.Bitmap != null)
                    using (Bitmap copy = new Bitmap(a.Bitmap))
                        return motionDetector.ProcessFrame(copy);
                else
                    return 0;
            }
            else
                return 0;
        }
        public event EventHandler<TimeReceivedEventArgs> TimeReceived;
        /// <summary>
        /// Raised through the shared Events helper with the dispatcher, like the frame and
        /// connection events.
        /// </summary>
        internal void OnTimeReceived(string channel, Time timestamp, bool flanke)
        {
            Events.OnEvent<TimeReceivedEventArgs>(TimeReceived, this, new TimeReceivedEventArgs { Channel = channel, Timestamp = timestamp, Flanke = flanke }, dispatcher);
        }

        public event EventHandler<CameraSyncChangedEventArgs> SyncChanged;
        /// <summary>
        /// Unlike OnTimeReceived, no dispatcher is passed to Events.OnEvent here.
        /// </summary>
        internal void OnSyncChanged(CameraSyncChangedEventArgs e)
        {
            Events.OnEvent<CameraSyncChangedEventArgs>(SyncChanged, this, e);
        }
    }
}
