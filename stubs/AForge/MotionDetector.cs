// Stand-in for AForge.Vision.Motion (not served by NuGet): a small frame-difference motion detector.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Vision.Motion
{
    public interface IMotionDetector
    {
        /// <summary>Share (0..1) of the pixels that differ from the background.</summary>
        float ProcessFrame(byte[] gray);
    }

    /// <summary>
    /// Keeps a background that follows the frames one grey level per frame; a pixel counts as
    /// moving when it differs from the background by more than DifferenceThreshold.
    /// </summary>
    public class SimpleBackgroundModelingDetector : IMotionDetector
    {
        byte[] background;

        public int DifferenceThreshold { get; set; } = 15;

        public float ProcessFrame(byte[] gray)
        {
            if (background == null || background.Length != gray.Length)
            {
                background = (byte[])gray.Clone();
                return 0;
            }
            int changed = 0;
            for (int i = 0; i < gray.Length; i++)
            {
                int diff = gray[i] - background[i];
                if (Math.Abs(diff) > DifferenceThreshold) changed++;
                background[i] = (byte)(background[i] + Math.Sign(diff));
            }
            return (float)changed / gray.Length;
        }
    }

    public class MotionDetector
    {
        readonly IMotionDetector detector;

        public MotionDetector(IMotionDetector detector)
        {
            this.detector = detector;
        }

        public float ProcessFrame(Bitmap image)
        {
            int w = image.Width, h = image.Height;
            var data = image.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] row = new byte[data.Stride * h];
            Marshal.Copy(data.Scan0, row, 0, row.Length);
            image.UnlockBits(data);
            byte[] gray = new byte[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int p = y * data.Stride + x * 3;
                    gray[y * w + x] = (byte)((row[p] * 29 + row[p + 1] * 150 + row[p + 2] * 77) >> 8);
                }
            return detector.ProcessFrame(gray);
        }
    }
}
