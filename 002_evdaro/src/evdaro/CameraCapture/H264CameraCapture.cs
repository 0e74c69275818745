/*
 * Pulls video from an RTSP camera on a background thread and republishes each decoded frame as a
 * JPEG byte stream through the base capture's events. Start spawns ReceiveLoop, which connects,
 * receives until the stream ends or fails, and reconnects after a pause, reporting Connecting,
 * Connected and Disconnected along the way. Each frame the client raises goes to OnFrameReceived,
 * which picks a decoder per codec, writes the decoded pixels into one reused 24-bit bitmap and
 * encodes it at quality 70. Stop aborts the worker, and IsRunning is true only while a worker
 * thread reference is held.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using RtspClientSharp;
using RtspClientSharp.RawFrames;
using RtspClientSharp.RawFrames.Video;
using evdaro.CameraCapture.H264Decoding;
using evdaro.CameraCapture.H264Decoding.DecodedFrames;

namespace evdaro.CameraCapture
{

    public class H264CameraCapture : CameraCapture
    {
        private H264CameraCaptureSettings _settings;

        public H264CameraCaptureSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        /// <summary>
        /// Settings is read again by ReceiveLoop at the start of every connection attempt, so
        /// replacing it takes effect on the next reconnect.
        /// </summary>
        public H264CameraCapture(System.ComponentModel.ISynchronizeInvoke dispatcher, H264CameraCaptureSettings settings) : base(dispatcher, settings)
        {
            this.Settings = settings;
        }

        public override string ToString()
        {
            return "H264 (RTSP): " + this.Settings.ToString();
        }
        private Thread _workerThread;

        /// <summary>
        /// An existing worker is stopped first, so Start never leaves two ReceiveLoop threads on
        /// one instance. Connecting is raised here on the caller's thread and again by ReceiveLoop
        /// at the start of each attempt.
        /// </summary>
        public override void Start()
        {
            if (IsRunning)
            {
                Stop();
            }

            OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });

            _workerThread = new Thread(ReceiveLoop);
            _workerThread.CurrentUICulture = _workerThread.CurrentCulture;
            // A background thread does not keep the process alive at exit while it is still
            // cycling through reconnects.
            _workerThread.IsBackground = true;
            _workerThread.Name = "H264CameraCapture";
            _workerThread.Start();
        }

        /// <summary>
        /// Calling Stop with no worker does nothing and raises no event.
        /// </summary>
        public override void Stop()
        {
            if (!IsRunning)
            {
                return;
            }

            // Abort raises ThreadAbortException inside ReceiveLoop, whose handler ends the loop;
            // the join waits at most three seconds, after which Stop clears the reference and
            // reports Disconnected even if the worker is still unwinding.
            _workerThread.Abort();
            _workerThread.Join(TimeSpan.FromSeconds(3));    // to be sure the thread has terminated before this call ends
            _workerThread = null;

            OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected });
        }

        public override bool IsRunning
        {
            get { return _workerThread != null; }
        }

        /// <summary>
        /// Each pass builds a fresh client from the current Settings, connects, then blocks in
        /// ReceiveAsync while frames flow to OnFrameReceived. When receiving ends or fails, the
        /// client is disposed and the loop waits three seconds before trying again. Only
        /// cancellation or a thread abort leaves the loop.
        /// </summary>
        private void ReceiveLoop()
        {
            while (true)
            {
                try
                {
                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });

                    ConnectionParameters connectionParameters;

                    // Credentials are sent only when a username is set; with an empty username the
                    // password is ignored.
                    if (String.IsNullOrEmpty(Settings.Username))
                    {
                        connectionParameters = new ConnectionParameters(new Uri(Settings.Url));
                    }
                    else
                    {
                        connectionParameters = new ConnectionParameters(new Uri(Settings.Url), new NetworkCredential(Settings.Username, Settings.Password));
                    }

                    var source = new CancellationTokenSource();

                    using (var rtspClient = new RtspClient(connectionParameters))
                    {
                        rtspClient.FrameReceived += OnFrameReceived;

                        try
                        {
                            rtspClient.ConnectAsync(source.Token).GetAwaiter().GetResult();
                        }
                        catch (System.OperationCanceledException)
                        {
                            break;
                        }
                        catch (RtspClientSharp.Rtsp.RtspClientException ex)
                        {
                            Console.WriteLine(ex.ToString());
                            // Pauses three seconds like the other failures before it retries.
                            Thread.Sleep(3000);
                            // Leaving through continue disposes this client and skips the sleep at
                            // the end of the loop, so this path waits three seconds in total
                            // rather than six, and raises neither Connected nor Disconnected.
                            continue;
                        }

                        OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connected });

                        try
                        {
                            // Returns only when the stream ends or throws; a library error here is
                            // logged and then falls through to the pause and a reconnect without a
                            // Disconnected event.
                            rtspClient.ReceiveAsync(source.Token).GetAwaiter().GetResult();
                        }
                        catch (System.OperationCanceledException)
                        {
                            break;
                        }
                        catch (RtspClientSharp.Rtsp.RtspClientException ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // The runtime rethrows ThreadAbortException at the end of this catch unless
                    // the abort is reset, so the thread ends here either way.
                    break;
                }
                catch (WebException ex)
                {
                    // A 401 reply is reported with a localized unauthorized message instead of the
                    // raw web error; every other WebException is passed on as is. Both report
                    // Disconnected and then retry after the pause.
                    if (ex.Response is HttpWebResponse && (ex.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = new Exception(evdaro.CameraCapture.Localization.Strings.UnauthorizedAccess) });
                    }
                    else
                    {
                        OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = ex });
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure, including a malformed URL from the settings, is reported
                    // as Disconnected and retried.
                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = ex });
                }

                Thread.Sleep(3000);
            }
        }

        /// <summary>
        /// One pool per capture, so no decoder is fed by two cameras; keyed by codec.
        /// </summary>
        private readonly Dictionary<VideoCodec, H264Decoder> _decodersPool = new Dictionary<VideoCodec, H264Decoder>();

        /// <summary>
        /// Decode target reused across frames; replaced only when the decoded width or height
        /// changes.
        /// </summary>
        private Bitmap _converted;
        /// <summary>
        /// Cache for GetEncoder, holding the first codec found for the requested format.
        /// </summary>
        private ImageCodecInfo _jpgEncoder;
        /// <summary>
        /// Holds the codec GetEncoder returns for ImageFormat.Jpeg; while null it also marks that
        /// the encoder parameters below are not built yet.
        /// </summary>
        private System.Drawing.Imaging.ImageCodecInfo myImageCodecInfoPNG;
        /// <summary>
        /// One quality setting of 70 applied to every saved frame.
        /// </summary>
        private System.Drawing.Imaging.EncoderParameters myEncoderParameters;

        /// <summary>
        /// Raised by the RTSP client for each received frame; non-video frames are dropped. A video
        /// frame is decoded, converted to BGR24 inside _converted, encoded and handed to
        /// OnBytesForFrameReceived with a null second argument.
        /// </summary>
        private void OnFrameReceived(object sender, RawFrame rawFrame)
        {
            var rawVideoFrame = rawFrame as RawVideoFrame;

            if (rawVideoFrame == null)
                return;

            H264Decoder pool = GetDecodersPool(rawVideoFrame);

            IDecodedVideoFrame decodedVideoFrame = pool.DecodeFrame(rawVideoFrame);

            // A frame that yields no picture is skipped without touching the bitmap or the frame
            // rate.
            if (decodedVideoFrame is null) return;

            // Byte length of one BGR24 row at the decoder's output width; TransformTo writes rows
            // at this spacing into the locked buffer of _converted.
            int stride = PixelFormatHelpers.GetStride(pool.MunicTransformedFrame.Width, H264Decoding.PixelFormat.Bgr24);

            // Single allocation, reused on every frame.
            if (_converted == null || _converted.Width != pool.MunicTransformedFrame.Width || _converted.Height != pool.MunicTransformedFrame.Height)
            {
                // A stream switching from 1280x720 to 1920x1080 gets a new bitmap on its first
                // 1920x1080 frame; frames of unchanged size reuse the old one.
                _converted = new Bitmap(pool.MunicTransformedFrame.Width, pool.MunicTransformedFrame.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            }

            // Output size comes from MunicTransformedFrame, the same dimensions as _converted, so
            // the write fills exactly the locked rectangle; BGR24 matches the byte order
            // Format24bppRgb uses in memory.
            var transformParameters = new TransformParameters(
                System.Drawing.RectangleF.Empty,
                new System.Drawing.Size(pool.MunicTransformedFrame.Width, pool.MunicTransformedFrame.Height),
                ScalingPolicy.Stretch,
                H264Decoding.PixelFormat.Bgr24,
                ScalingQuality.Bicubic
            );

            // Locking lets the decoder write pixels straight into the bitmap; UnlockBits has to
            // run before Save reads it.
            BitmapData bmpData = _converted.LockBits(
                new System.Drawing.Rectangle(0, 0, _converted.Width, _converted.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                _converted.PixelFormat);

            decodedVideoFrame.TransformTo(bmpData.Scan0, stride, transformParameters);

            _converted.UnlockBits(bmpData);

            // The encoder lookup and the quality parameter are built once, on the first decoded
            // frame, and reused for every later one.
            if (myImageCodecInfoPNG == null)
            {
                myImageCodecInfoPNG = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);

                myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

                var myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 70L);
                myEncoderParameters.Param[0] = myEncoderParameter;
            }

            // A fresh stream per frame; Save leaves its position at the end of the data and it is
            // handed on without rewinding.
            var memoryStream = new MemoryStream();

            _converted.Save(memoryStream, myImageCodecInfoPNG, myEncoderParameters);

            // Counted only for frames that produced an image.
            UpdateFramerate();

            OnBytesForFrameReceived(memoryStream, null);
        }

        /// <summary>
        /// Caches the first codec whose FormatID matches; later calls return that codec whatever
        /// format they pass, and a miss returns null without caching, so the search repeats next
        /// time.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            if (_jpgEncoder == null)
            {
                ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

                foreach (ImageCodecInfo codec in codecs)
                {
                    if (codec.FormatID == format.Guid)
                    {
                        _jpgEncoder = codec;
                        return codec;
                    }
                }
                return null;
            }
            else
            {
                return _jpgEncoder;
            }
        }

        /// <summary>
        /// Opens a decoder the first time a frame of a given codec arrives and keeps it for the
        /// life of the capture, so decoder state carries across frames of the same stream.
        /// </summary>
        private H264Decoder GetDecodersPool(RawVideoFrame rawVideoFrame)
        {
            VideoCodec codecId = GetCodecId(rawVideoFrame);

            H264Decoder pool;

            if (!_decodersPool.TryGetValue(codecId, out pool))
            {
                pool = H264Decoder.Open(codecId);
                _decodersPool.Add(codecId, pool);
            }

            return pool;
        }

        /// <summary>
        /// RawJpegFrame maps to Primary and RawH264Frame to Secondary; any other video frame type
        /// throws out of OnFrameReceived.
        /// </summary>
        private VideoCodec GetCodecId(RawVideoFrame rawVideoFrame)
        {
            if (rawVideoFrame is RawJpegFrame)
                return VideoCodec.Primary;

            if (rawVideoFrame is RawH264Frame)
                return VideoCodec.Secondary;

            throw new ArgumentOutOfRangeException(nameof(rawVideoFrame));
        }
    }
}
