// Stand-in for RtspClientSharp (RTSP client library, not served by NuGet): no RTSP stack here, connecting reports that.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using RtspClientSharp.RawFrames;

namespace RtspClientSharp
{
    public class ConnectionParameters
    {
        public ConnectionParameters(Uri connectionUri) { ConnectionUri = connectionUri; }
        public ConnectionParameters(Uri connectionUri, NetworkCredential credentials) : this(connectionUri) { Credentials = credentials; }
        public Uri ConnectionUri { get; }
        public NetworkCredential Credentials { get; }
    }

    public class RtspClient : IDisposable
    {
        public RtspClient(ConnectionParameters connectionParameters) { ConnectionParameters = connectionParameters; }
        public ConnectionParameters ConnectionParameters { get; }
        public event EventHandler<RawFrame> FrameReceived;

        public Task ConnectAsync(CancellationToken token)
        {
            // Fails when awaited, where RtspClientSharp would connect; the call itself never
            // throws.
            return Task.FromException(new NotSupportedException("No RTSP client here: cannot connect to " + ConnectionParameters.ConnectionUri));
        }

        public Task ReceiveAsync(CancellationToken token)
        {
            return Task.FromException(new NotSupportedException("No RTSP client here"));
        }

        public void Dispose() { FrameReceived = null; }
    }
}

namespace RtspClientSharp.Rtsp
{
    public class RtspClientException : Exception
    {
        public RtspClientException(string message) : base(message) { }
    }
}

namespace RtspClientSharp.RawFrames
{
    public abstract class RawFrame
    {
        protected RawFrame(DateTime timestamp, ArraySegment<byte> frameSegment) { Timestamp = timestamp; FrameSegment = frameSegment; }
        public DateTime Timestamp { get; }
        public ArraySegment<byte> FrameSegment { get; }
    }
}

namespace RtspClientSharp.RawFrames.Video
{
    public abstract class RawVideoFrame : RawFrame
    {
        protected RawVideoFrame(DateTime timestamp, ArraySegment<byte> frameSegment) : base(timestamp, frameSegment) { }
    }

    public class RawJpegFrame : RawVideoFrame
    {
        public RawJpegFrame(DateTime timestamp, ArraySegment<byte> frameSegment) : base(timestamp, frameSegment) { }
    }

    public abstract class RawH264Frame : RawVideoFrame
    {
        protected RawH264Frame(DateTime timestamp, ArraySegment<byte> frameSegment) : base(timestamp, frameSegment) { }
    }

    public class RawH264IFrame : RawH264Frame
    {
        public RawH264IFrame(DateTime timestamp, ArraySegment<byte> frameSegment, ArraySegment<byte> spsPpsSegment) : base(timestamp, frameSegment) { SpsPpsSegment = spsPpsSegment; }
        public ArraySegment<byte> SpsPpsSegment { get; }
    }
}
