namespace evdaro.CameraCapture
{
    /// <summary>
    /// Byte-buffer search used by the MJPEG stream reader to find boundaries and JPEG markers.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Index in <paramref name="buffer"/> where <paramref name="sequence"/> starts, searching only the
        /// <paramref name="count"/> bytes from <paramref name="startIndex"/> on (the match must lie wholly inside
        /// them and inside the buffer); -1 when it is not there, or for a null or empty sequence.
        /// </summary>
        public static int FindIndexOfSequence(byte[] buffer, byte[] sequence, int startIndex, int count)
        {
            if (buffer == null || sequence == null || sequence.Length == 0 || startIndex < 0)
                return -1;
            long end = System.Math.Min((long)startIndex + count, buffer.Length);
            for (long i = startIndex; i + sequence.Length <= end; i++)
            {
                int j = 0;
                while (j < sequence.Length && buffer[i + j] == sequence[j])
                    j++;
                if (j == sequence.Length)
                    return (int)i;
            }
            return -1;
        }
    }
}
