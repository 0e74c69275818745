using System;
using System.Collections.Generic;
using System.Linq;
using evdaro.Competition;

namespace IDCam
{
    /// <summary>
    /// One captured frame on its way into the competition (FrameRecordManager) or waiting in the
    /// FrameBuffer for an impulse.
    /// </summary>
    public class RecordableFrame
    {
        public int CameraIndex { get; set; }
        public Time Timestamp { get; set; }
        public int SequenceNr { get; set; }
        /// <summary>
        /// The JPEG file, or the frame's Id in the camera's LiteDB file.
        /// </summary>
        public string DestinationFilename { get; set; }
        public byte[] Bytes { get; set; }
        public System.Drawing.Bitmap Bitmap { get; set; }
        public bool HasBitmapCreated => Bitmap != null;
    }

    public class RecordStateChangedEventArgs : EventArgs
    {
        public bool IsRecording { get; set; }
    }

    /// <summary>
    /// The frames of the last seconds that were not recorded, so an impulse can take the frames
    /// from before it (PreImpulseRecordTime).
    /// </summary>
    public class FrameBuffer
    {
        readonly List<RecordableFrame> frames = new List<RecordableFrame>();

        public int FrameCount
        {
            get { lock (frames) return frames.Count; }
        }

        /// <summary>
        /// Adds the frame and drops the frames older than its timestamp minus keep.
        /// </summary>
        public void Add(RecordableFrame frame, Time keep)
        {
            lock (frames)
            {
                frames.Add(frame);
                frames.RemoveAll(f => f.Timestamp < frame.Timestamp - keep);
            }
        }

        /// <summary>
        /// Removes and returns the frames from begin to end, in the order they came.
        /// </summary>
        public List<RecordableFrame> Take(Time begin, Time end)
        {
            lock (frames)
            {
                var taken = frames.Where(f => f.Timestamp >= begin && f.Timestamp <= end).ToList();
                frames.RemoveAll(taken.Contains);
                return taken;
            }
        }
    }
}
