using System;
using System.IO;
using System.Net;
using System.Text;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// HTTP side of the MJPEG and static JPEG captures: the request, the multipart boundary, the
    /// split into JPEG parts and the single image. Holds no WPF type.
    /// </summary>
    public static class MjpegStream
    {
        public static HttpWebRequest CreateRequest(string url, string username, string password, int timeoutMilliseconds)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (timeoutMilliseconds > 0) request.Timeout = timeoutMilliseconds;
            if (!string.IsNullOrEmpty(username)) request.Credentials = new NetworkCredential(username, password);
            request.Proxy = null;
            return request;
        }

        /// <summary>
        /// A 401 answer is reported with the localized text, like the Axis capture does.
        /// </summary>
        public static Exception Unauthorized(Exception ex)
        {
            return (ex as WebException)?.Response is HttpWebResponse r && r.StatusCode == HttpStatusCode.Unauthorized
                ? new Exception(Localization.Strings.UnauthorizedAccess) : ex;
        }

        /// <summary>
        /// The boundary parameter of a multipart (x-mixed-replace) content type.
        /// </summary>
        public static byte[] GetBoundary(string contentType)
        {
            int index = -1;
            if (contentType == null || !contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) ||
                (index = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase)) == -1)
                throw new Exception("This is not a valid mjpeg stream: " + contentType);
            string boundary = contentType.Substring(index + 9).Split(';')[0].Trim(' ', '"');
            return Encoding.ASCII.GetBytes(boundary);
        }

        private static readonly byte[] jpegStart = { 0xFF, 0xD8 };

        /// <summary>
        /// Each part's JPEG runs from its start marker to the next boundary (without the line break
        /// and dashes before it); frameReceived gets it before the buffer moves on. Throws when the
        /// stream ends.
        /// </summary>
        public static void ReadFrames(Stream stream, byte[] boundary, Action<MemoryStream> frameReceived)
        {
            byte[] buffer = new byte[4 * 1024 * 1024];
            int length = 0;
            while (true)
            {
                // a part that does not fit is dropped
                if (length == buffer.Length) length = 0;
                int read = stream.Read(buffer, length, buffer.Length - length);
                if (read == 0) throw new Exception("Stream ended");
                length += read;

                int start;
                while ((start = Util.FindIndexOfSequence(buffer, jpegStart, 0, length)) != -1)
                {
                    int next = Util.FindIndexOfSequence(buffer, boundary, start, length - start);
                    if (next == -1) break;
                    int end = next;
                    while (end > start && (buffer[end - 1] == '-' || buffer[end - 1] == '\r' || buffer[end - 1] == '\n')) end--;
                    using (MemoryStream frame = new MemoryStream(buffer, start, end - start))
                    {
                        frameReceived(frame);
                    }
                    length -= next;
                    Array.Copy(buffer, next, buffer, 0, length);
                }
            }
        }

        /// <summary>
        /// One whole image from a URL.
        /// </summary>
        public static MemoryStream ReadImage(string url, string username, string password, int timeoutMilliseconds)
        {
            using (WebResponse response = CreateRequest(url, username, password, timeoutMilliseconds).GetResponse())
            {
                MemoryStream image = new MemoryStream();
                response.GetResponseStream().CopyTo(image);
                return image;
            }
        }
    }
}
