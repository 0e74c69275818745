namespace WebSocketLibrary
{
    /// <summary>
    /// The values WsImageConverter.NewExtractTheTimeStamp reads from a camera JPEG's APP1 block.
    /// The timestamp is in microseconds.
    /// </summary>
    public class JPEG_HDR_C
    {
        public int n32FrameCount;
        public long n64TimeStamp;
        public double db64TimeStamp;
        public short n16LineRate;
    }
}
