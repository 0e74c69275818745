/*
 * Connects to an Axis camera over HTTP, reads its multipart MJPEG stream on a background thread
 * and hands each JPEG frame to the base class, and also reads and writes camera parameters through
 * param.cgi. Start launches captureThread, which runs a retry loop: open the stream, parse frames
 * until an error, report Disconnected, wait ten seconds, then reconnect. Stop aborts that thread.
 * Every request goes through CreateHttpWebRequest, so the Settings timeout, credentials and proxy
 * choice apply everywhere. Camera values are matched against the WhiteBalance and ExposureTime
 * tables and published through PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using evdaro.CameraCapture.Localization;
using Vapix;

namespace evdaro.CameraCapture
{
    public class FrameCapturedEventArgs : EventArgs
    {
        /// <summary>
        /// bitmap captured by the camera
        /// Use only one of Bitmap and BitmapSource
        /// </summary>
        public System.Drawing.Bitmap Bitmap { get; set; }

        /// <summary>
        /// bitmapsource captured by the camera
        /// Use only one of Bitmap and BitmapSource
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource BitmapSource { get; set; }

        /// <summary>
        /// captured framerate
        /// </summary>
        public int Framerate { get; set; }

        /// <summary>
        /// captured motion level
        /// </summary>
        public float MotionLevel { get; set; }
        public byte[] Bytes { get; set; }
        /// <summary>
        /// sequence number of received frame
        /// </summary>
        public int SequenceNr { get; set; }

        public evdaro.Competition.Time TimeReceived { get; set; }
        public evdaro.Competition.Time Timestamp { get; set; }
        /// <summary>
        /// the Unix Timestamp, OptiC3 specific
        /// </summary>
        public DateTime OptiC3UnixTimestamp { get; set; }
    }
    
    /// <summary>
    /// Reported through OnConnectionStateChanged. This class sets Exception only together with
    /// Disconnected: either the caught exception or, for HTTP 401, a new one carrying the localized
    /// UnauthorizedAccess text.
    /// </summary>
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public enum ConnectionStates
        {
            Connected,
            Connecting,
            Disconnected,
            Initial,
        }

        public ConnectionStateChangedEventArgs.ConnectionStates ConnectionState { get; set; }
        public Exception Exception { get; set; }

        public bool ExceptionOnParsingBytes { get; set; }
    }

    public class CameraSyncChangedEventArgs : EventArgs
    {
        public evdaro.Competition.Time Time { get; set; }
    }

    /// <summary>
    /// Has access to all the Axis http api - see http://www.axis.com/techsup/cam_servers/dev/cgi-bin/option.pl
    /// </summary>
    public class AxisMjpegCameraCapture : CameraCapture, INotifyPropertyChanged
    {
        /// <summary>
        /// Same object as the one passed to the base constructor. Settings.Url is read again at
        /// each connection attempt, so changes take effect on the next reconnect.
        /// </summary>
        public AxisMjpegCameraCaptureSettings Settings { get; set; }

        /// <summary>
        /// Non-null from Start until Stop; IsRunning is derived only from this field.
        /// </summary>
        private Thread backgroundThread = null;

        public enum SerialNumberStates
        {
            Unknown,
            StartedQuery,
            QueryFailed,
            QuerySuceeded
        }

        public SerialNumberStates SerialNumberState;

        private string _SerialNumber = null;

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber
        {
            get
            {
                return _SerialNumber;
            }
            set
            {
                _SerialNumber = value;
            }
        }
        public event EventHandler SerialNumberQueried;
        /// <summary>
        /// Raises SerialNumberQueried with a blocking Invoke on the dispatcher's thread when called
        /// from another thread, and directly otherwise. Copying the delegate into handler first
        /// keeps a concurrent unsubscribe from nulling it between the check and the call.
        /// </summary>
        public void OnSerialNumberQueried()
        {
            var handler = SerialNumberQueried;
            if (handler != null)
            {
                if (dispatcher != null)
                {
                    if (dispatcher.InvokeRequired)
                    {
                        dispatcher.Invoke(handler, new object[] { this, EventArgs.Empty });
                        return;
                    }
                }
                handler(this, EventArgs.Empty);
            }
        }

        public AxisMjpegCameraCapture(ISynchronizeInvoke dispatcher, AxisMjpegCameraCaptureSettings settings)
            : base(dispatcher, settings)
        {
            Settings = settings;

        }

        public override string ToString()
        {
            return "AxisMjpegCamera" + Settings.ToString();
        }



        /// <summary>
        /// Calling Start while running stops the old thread first, so Disconnected is raised before
        /// the new Connecting. captureThread raises Connecting again at the top of each attempt, so
        /// listeners see it twice on start.
        /// </summary>
        public override void Start()
        {
            if (this.IsRunning)
            {
                Stop();//stop a possibly running background thread
            }

            this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });


            backgroundThread = new Thread(captureThread);
            backgroundThread.CurrentUICulture = backgroundThread.CurrentCulture;

            // A background thread, so a capture loop that is still retrying does not keep the
            // process alive at exit.
            backgroundThread.IsBackground = true;

            backgroundThread.Priority = ThreadPriority.Highest;
            backgroundThread.Name = "Axis";
            backgroundThread.Start();
        }


        /// <summary>
        /// Aborts the capture thread, which catches ThreadAbortException and leaves its retry loop.
        /// Then waits at most three seconds for it to end before clearing the field and raising
        /// Disconnected.
        /// </summary>
        public override void Stop()
        {
            if (IsRunning == false)
            {
                return;
            }

            backgroundThread.Abort();
            backgroundThread.Join(TimeSpan.FromSeconds(3));
            backgroundThread = null;

            this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected });
        }



        public override bool IsRunning
        {
            get { return backgroundThread != null; }
        }


        private void captureThread()
        {
            // One receive buffer for the whole thread, reused across reconnects; frames are sliced
            // out of it in place.
            byte[] buffer = new byte[4 * 1024 * 1024]; //4 MB
            const int readIncrement = 1024;

            
            byte[] jpegHeader = new byte[] { 0xFF, 0xD8, 0xFF }; //start of first frame

            while (true)
            {
                try
                {
                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });

                    // Parser state, reset on each connection. bufferLength is the number of bytes
                    // held. jpegBeginIdx is where the next search starts. boundaryIdx is the
                    // window length from there, kept equal to bufferLength - jpegBeginIdx.
                    // contentTypeState is 1 while seeking the JPEG start and 2 while seeking the
                    // closing boundary. jpegBuff1FFIdx marks where the current frame starts.
                    int read = 0;
                    int boundaryIdx = 0;
                    int bufferLength = 0;
                    int jpegBeginIdx = 0;
                    int contentTypeState = 1;
                    int jpegBuff1FFIdx = 0;

                    System.Net.HttpWebRequest request = CreateHttpWebRequest(Settings.Url);
                    using System.Net.WebResponse response = request.GetResponse();

                    string contentType = response.ContentType;
                    // Accepts only a multipart x-mixed content type; anything else throws, is
                    // reported as Disconnected and retried after ten seconds.
                    if (contentType.Split('/')[0] != "multipart" || !contentType.Contains("x-mixed"))
                    {

                        throw new Exception("This is not a valid mjpeg stream. Are you sure you\nare connecting to" +
                                            "a valid camera/stream?");
                    }
                    // Takes the text after the first '=' that follows "boundary"; a header ending
                    // in boundary="myboundary" gives myboundary once spaces and quotes are
                    // trimmed.
                    int boundaryStart = contentType.IndexOf("boundary",0);
                    if (boundaryStart != -1)
                    {
                        boundaryStart = contentType.IndexOf("=",boundaryStart+8);
                    }
                    if (boundaryStart == -1)
                    {
                        throw new Exception("Could not get the boundary for the stream.");

                    }
                    string innerBoundary = contentType.Substring(boundaryStart + 1);
                    innerBoundary = innerBoundary.Trim(new char[] { ' ', '"' });
                    System.Text.ASCIIEncoding a = new System.Text.ASCIIEncoding();
                    byte[] boundary = a.GetBytes(innerBoundary);

                    bool foundBoundary = false;

                    Stream responseStream = response.GetResponseStream();
                    // The stream timeouts use the same setting as the request, so a camera that
                    // stops sending makes Read throw and the connection is retried.
                    responseStream.ReadTimeout = this.Settings.TimeoutMilliseconds;
                    responseStream.WriteTimeout = this.Settings.TimeoutMilliseconds;


                    this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connected });

                    while (true)
                    {
                        //check for buffer overflow
                        if (bufferLength > buffer.Length - readIncrement)
                        {
                            // When less than readIncrement bytes of space remain, all buffered
                            // data is dropped and parsing restarts on an empty buffer, keeping
                            // contentTypeState. This guarantees the next Read always has room for
                            // a full 1024-byte chunk.
                            bufferLength = boundaryIdx = jpegBeginIdx = 0;
                        }

                        //read some data from the MJPEG-stream
                        read = responseStream.Read(buffer, bufferLength, readIncrement);

                        // Zero bytes means the camera closed the connection; throwing sends it to
                        // the generic catch, which reports Disconnected and reconnects.
                        if (read == 0)
                        {
                            throw new Exception("Stream ended");
                        }

                        bufferLength += read;
                        // Growing the window by the bytes just read keeps boundaryIdx equal to
                        // bufferLength - jpegBeginIdx.
                        boundaryIdx += read;

                        //try to find the boundary at the start of frame, omitting possible '\n' and '\r' beforehand
                        if (!foundBoundary)
                        {
                            // Until the first boundary is seen, the search covers the whole buffer
                            // from index 0, and reads keep accumulating.
                            jpegBeginIdx = Util.FindIndexOfSequence(buffer, boundary,0,boundaryIdx);
                            if (jpegBeginIdx == -1)
                            {
                                continue; //couldn't find beginning of frame so continue
                            }
                            // Extends the boundary leftwards to the start of its line, so the
                            // marker searched from now on includes any prefix written before the
                            // header value; a line --myboundary turns myboundary into
                            // --myboundary.
                            for (int i = jpegBeginIdx - 1; i >= 0; i--)
                            {
                                byte b = buffer[i];
                                if (b != '\n' && b != '\r')
                                {
                                    innerBoundary = ((char)b) + innerBoundary;
                                }
                                else
                                {
                                    break;
                                }
                            }

                            boundary = a.GetBytes(innerBoundary);

                            foundBoundary = true;
                        }



                        #region state 1: find contenttype header and data offset
                        if (contentTypeState == 1)
                        {
                            // State 1 looks for the three-byte jpegHeader inside the current
                            // window; its position is kept in jpegBuff1FFIdx as the first byte of
                            // the frame.
                            jpegBuff1FFIdx = Util.FindIndexOfSequence(buffer, jpegHeader, jpegBeginIdx, boundaryIdx);
                            if (jpegBuff1FFIdx != -1)
                            {
                                jpegBeginIdx = jpegBuff1FFIdx;
                                boundaryIdx = bufferLength - jpegBeginIdx;

                                contentTypeState = 2;
                                
                            }
                            else
                            {
                                // Not found: keeps only the last two bytes in the window, so a
                                // header split across two reads is still found once the next read
                                // extends the window.
                                boundaryIdx = jpegHeader.Length - 1;
                                jpegBeginIdx = bufferLength - boundaryIdx;
                            }
                        }
                        #endregion state 1: find contenttype header and data offset

                        #region state 2: find next boundary
                        // Runs only while the window is at least one boundary long. Each boundary
                        // found ends one frame and switches back to state 1, so at most one frame
                        // is delivered per read.
                        while (contentTypeState == 2 && boundaryIdx >= boundary.Length)
                        {
                            int boundaryBuffIdx = Util.FindIndexOfSequence(buffer, boundary, jpegBeginIdx, boundaryIdx);
                            if (boundaryBuffIdx != -1)
                            {
                                jpegBeginIdx = boundaryBuffIdx;
                                boundaryIdx = bufferLength - jpegBeginIdx;

                                this.UpdateFramerate();

                                Competition.Time timeReceived = Competition.Clock.CurrentTime;
                                
                                // The frame runs from jpegBuff1FFIdx up to the boundary; a start
                                // of 300 and a boundary at 4200 give 3900 bytes. The MemoryStream
                                // wraps the shared buffer without copying, so
                                // OnBytesForFrameReceived must finish with it before returning,
                                // because the compaction below overwrites these bytes.
                                using (MemoryStream stream = new MemoryStream(buffer,jpegBuff1FFIdx,boundaryBuffIdx-jpegBuff1FFIdx))
                                {
                                    this.OnBytesForFrameReceived(stream,timeReceived);
                                }


                                // Compaction moves the bytes after the boundary to the buffer
                                // start. Continuing the example with bufferLength 5000 and a
                                // 12-byte boundary: jpegBeginIdx becomes 4212, 788 bytes move to
                                // index 0, and bufferLength becomes 788.
                                jpegBeginIdx = boundaryBuffIdx + boundary.Length;
                                boundaryIdx = bufferLength - jpegBeginIdx;
                                Array.Copy(buffer, jpegBeginIdx, buffer, 0, boundaryIdx);
                                bufferLength = boundaryIdx;

                                jpegBeginIdx = 0;
                                contentTypeState = 1;

                            }
                            else
                            {
                                // Not found: keeps boundary.Length - 1 trailing bytes (11 for a
                                // 12-byte boundary) so a split boundary is found later. That
                                // window is shorter than the boundary, so the loop exits until
                                // more data arrives.
                                boundaryIdx = boundary.Length-1;
                                jpegBeginIdx = bufferLength - boundaryIdx;
                            }
                        }
                        #endregion state 2: find next boundary
                    }
                }
                catch (ThreadAbortException)
                {
                    // Raised by the Abort in Stop; leaving the retry loop ends the thread without
                    // reconnecting.
                    break;
                }
                catch (System.Net.WebException ex)
                {

                    // An HTTP 401 reply is reported with the localized UnauthorizedAccess message
                    // instead of the raw WebException; other web errors pass through unchanged.
                    // Either way the loop sleeps and tries again.
                    if (ex.Response is System.Net.HttpWebResponse && (ex.Response as System.Net.HttpWebResponse).StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = new Exception(Strings.UnauthorizedAccess) });
                    }
                    else
                    {
                        OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = ex });
                    }
                }
                catch (Exception ex)
                {
                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = ex });
                }
                // Every failure waits ten seconds before the next connection attempt; Stop can
                // abort the thread during this sleep.
                Thread.Sleep(10000); //reconnect
            }
        }
        
        /// <summary>
        /// Shared by streaming and all parameter calls. The timeout is applied only when positive.
        /// Credentials are attached only when both username and password are non-empty. The proxy
        /// is removed unless UseProxyFromBrowser is true, in which case the default proxy stays.
        /// </summary>
        internal System.Net.HttpWebRequest CreateHttpWebRequest(string url)
        {
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);

            if (Settings.UserAgent != null)
            {
                request.UserAgent = Settings.UserAgent;
            }
            if (Settings.TimeoutMilliseconds > 0)
            {
                request.Timeout = Settings.TimeoutMilliseconds;
            }

            if (!string.IsNullOrEmpty(Settings.Username) && !string.IsNullOrEmpty(Settings.Password))
            {
                request.Credentials = new System.Net.NetworkCredential(Settings.Username, Settings.Password);
            }

            if (Settings.UseProxyFromBrowser == false)
            {
                request.Proxy = null;
            }


            return request;
        }

        /// <summary>
        /// Builds a param.cgi URL with action=update; the caller passes already formatted
        /// name=value pairs.
        /// </summary>
        private string CreateSetStuffUrl(string queryString)
        {
            return "http://" + Settings.Host + "/axis-cgi/param.cgi?action=update&" + queryString;
        }

        /// <summary>
        /// Same as CreateSetStuffUrl but with action=list, used to read parameters.
        /// </summary>
        private string CreateQueryUrl(string queryString)
        {
            return "http://" + Settings.Host + "/axis-cgi/param.cgi?action=list&" + queryString;
        }


        /// <summary>
        /// HttpWebRequest already throws WebException for error statuses; the explicit check also
        /// rejects any other status that is not OK.
        /// </summary>
        public void Restart()
        {
            string url = CreateSetStuffUrl("Properties.System.Restart=auto");
            HttpWebResponse resp = CreateHttpWebRequest(url).GetResponse() as HttpWebResponse;
            if (resp.StatusCode != HttpStatusCode.OK)
            {
                throw new WebException(resp.StatusDescription);
            }
        }



        internal void SetTime(DateTime time)
        {
            // Sends the DateTime fields as they are, with no time-zone conversion and no zero
            // padding; 14:05:09 gives Hour=14, Minute=5, Second=9.
            string url = CreateSetStuffUrl("Time.DateTime.Time.Hour=" + time.Hour + "&Time.DateTime.Time.Minute=" + time.Minute + "&Time.DateTime.Time.Second=" + time.Second + "&Time.DateTime.Date.Year=" + time.Year + "&Time.DateTime.Date.Month=" + time.Month + "&Time.DateTime.Date.Day=" + time.Day);

            HttpWebResponse resp = CreateHttpWebRequest(url).GetResponse() as HttpWebResponse;
            if (resp.StatusCode != HttpStatusCode.OK)
            {
                throw new WebException(resp.StatusDescription);
            }
        }

        internal void QueryDefaultSettings()
        {
            // Maps the camera's replies back to table entries by exact string match. A name
            // missing from the reply throws KeyNotFoundException, and a value absent from the
            // table leaves the property null. Each assignment raises PropertyChanged.
            var cameraProps = QueryCameraProps(KeyAndRawValue.ImageSrc_0_WhiteBalance);
            CurrentWhiteBalance = WhiteBalance.Values.FirstOrDefault(b => b.Value == cameraProps[WhiteBalance.Key]);
            CurrentMaxExposureTime = ExposureTime.Values.FirstOrDefault(b => b.Value == cameraProps[ExposureTime.MaxExposureTime]);
            CurrentMinExposureTime = ExposureTime.Values.FirstOrDefault(b => b.Value == cameraProps[ExposureTime.MinExposureTime]);
        }

        Dictionary<string,string> QueryCameraProps(string query)
        {
            string url = CreateQueryUrl("Properties." + query);

            var reply = CreateHttpWebRequest(url).GetResponse() as HttpWebResponse;
            if (reply.StatusCode != HttpStatusCode.OK)
            {
                throw new WebException(reply.StatusDescription);
            }
            // The reply holds one name=value pair per CRLF-separated line, and blank lines are
            // skipped. The text before the first '=' becomes the key and the text up to the next
            // '=' becomes the value. A repeated name makes Add throw.
            string replyText = new StreamReader(reply.GetResponseStream()).ReadToEnd();
            var dict = new Dictionary<string,string>();
            foreach (var row in replyText.Split(new[]{"\r\n"},StringSplitOptions.RemoveEmptyEntries))
            {
                var items = row.Split(new[] { "=" }, StringSplitOptions.None);
                dict.Add(items[0], items[1]);
            }
            return dict;
        }


        /// <summary>
        /// Backing fields for the three camera settings; the setters raise PropertyChanged on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        WhiteBalance _CurrentWhiteBalance;
        public WhiteBalance CurrentWhiteBalance
        {
            get { return _CurrentWhiteBalance; }
            set { _CurrentWhiteBalance = value; OnPropertyChanged("CurrentWhiteBalance"); }
        }
        ExposureTime _CurrentMinExposureTime;
        public ExposureTime CurrentMinExposureTime
        {
            get { return _CurrentMinExposureTime; }
            set { _CurrentMinExposureTime = value; OnPropertyChanged("CurrentMinExposureTime"); }
        }
        ExposureTime _CurrentMaxExposureTime;
        public ExposureTime CurrentMaxExposureTime
        {
            get { return _CurrentMaxExposureTime; }
            set { _CurrentMaxExposureTime = value; OnPropertyChanged("CurrentMaxExposureTime"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Unlike OnSerialNumberQueried, this posts with BeginInvoke, so a setter running off the
        /// UI thread does not wait for the notification to be handled.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                if (dispatcher != null)
                {
                    if (dispatcher.InvokeRequired)
                    {
                        dispatcher.BeginInvoke(PropertyChanged, new object[] { this, new PropertyChangedEventArgs(propertyName) });
                        return;
                    }
                }
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// CurrentWhiteBalance must already be set, by QueryDefaultSettings or by the UI; if it is
        /// null, the call throws before any request is made.
        /// </summary>
        internal void ApplyWhiteBalance()
        {
            ApplyCameraProperty(WhiteBalance.Key, CurrentWhiteBalance.Value);
        }

        private void ApplyCameraProperty(string key,string value)
        {
            // The key and value go unescaped into the update-action URL.
            string url = CreateSetStuffUrl("ImageSource.I0." + key + "="+value);

            // A status that is not OK throws WebException with the server's status description.
            HttpWebResponse resp = CreateHttpWebRequest(url).GetResponse() as HttpWebResponse;
            if (resp.StatusCode != HttpStatusCode.OK)
            {
                throw new WebException(resp.StatusDescription);
            }
            var replyText = new StreamReader(resp.GetResponseStream()).ReadToEnd();
        }
    }
}
