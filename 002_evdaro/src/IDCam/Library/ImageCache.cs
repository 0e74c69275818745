/*
 * Keeps a list of cache entries keyed by camera index and file name, and runs a background thread
 * that loops until aborted. About once a second, that thread drops images left unused longer than
 * the configured timeout. When the setting is on, it also loads missing images of the
 * competition's selected frame markers. GetCachedEntry and the timeout sweep share the entry list
 * under a lock on the list itself. ImageLoaded is raised from the background thread, so its
 * handlers run there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using evdaro.ScreenProtocol;
using System.Threading;
using evdaro.Splits;
using evdaro.Competition;
using evdaro.UserInterface;
using evdaro.CameraCapture;
using System.Monads.Collections;
using System.Windows.Media.Imaging;
using System.Collections.Concurrent;
using evdaro.Helpers;

namespace IDCam.Library
{
    public class ImageCache
    {
        CameraManager cameraManager;
        List<ImageCacheEntry> ImageCacheEntries = new List<ImageCacheEntry>();

        public ImageCache(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;

            // Each ImageCache starts its own sweep thread; IsBackground keeps it from holding the
            // process open.
            Thread thread = new Thread(CheckForTimeout);
            thread.IsBackground = true;
            thread.Start();
        }

        void CheckForTimeout()
        {
            // MinValue makes the first pass sweep immediately.
            DateTime LastTimeout = DateTime.MinValue;

            while (true)
            {
                try
                {
                    // If CheckTimeout throws, LastTimeout is not updated, so the sweep is retried
                    // on the next pass about 10 ms later rather than a second later.
                    if (DateTime.Now.Subtract(LastTimeout).TotalSeconds >= 1)
                    {
                        CheckTimeout();
                        LastTimeout = DateTime.Now;
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    cameraManager.Logging.Log(CamLoc.Exception_On_Camera_Timeout, ex, null, true);
                }

                try
                {
                    // The setting is read on every pass, so switching it takes effect without
                    // restarting the thread.
                    if (cameraManager.Settings.UseSeperareThreadForLoadingImages)
                        CheckLoadImages();

                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    cameraManager.Logging.Log(CamLoc.Exception_On_Camera_Load_Image, ex, null, true);
                }

                // Paces the loop: image loading is checked roughly every 10 ms, the timeout sweep
                // at most once a second.
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// True while a CheckLoadImages pass runs on the background thread; it is written without
        /// synchronization.
        /// </summary>
        public bool IsLoading = false;
        void CheckLoadImages()
        {
            IsLoading = true;
            if (cameraManager.Competition != null)
            {
                // The array index is reported as the camera index in the event; null markers and
                // markers that already hold an image are skipped.
                for (int i = 0; i < cameraManager.Competition.SelectedCameraFrameMarkers.Length; i++)
                {
                    var fm = cameraManager.Competition.SelectedCameraFrameMarkers[i];
                    if (fm != null && fm.Image == null)
                    {
                        fm.LoadImage();
                        OnImageLoaded(new ImageLoadedEventArgs() { CameraIndex = i, Image = fm.Image, FrameMarker = fm });
                    }
                }
            }
            IsLoading = false;
        }

        public event EventHandler<ImageLoadedEventArgs> ImageLoaded;
        public void OnImageLoaded(ImageLoadedEventArgs e)
        {
            ImageLoaded?.Invoke(this, e);
        }


        /// <summary>
        /// Entries without an image are kept whatever their age. With a 30 s timeout, an entry last
        /// read 31 s ago that holds an image is removed and its image set to null. With
        /// CacheTimeoutSeconds at 0, every entry holding an image goes at the next sweep.
        /// </summary>
        void CheckTimeout()
        {
            lock (ImageCacheEntries)
            {
                var list = ImageCacheEntries.Where(e => DateTime.Now.Subtract(e.LastAccessTime).TotalSeconds >= cameraManager.Settings.CacheTimeoutSeconds && e.CachedImage != null).ToList();
                if (list.Any())
                {
                    foreach (var entry in list)
                    {
                        ImageCacheEntries.Remove(entry);
                        // Clearing the image matters for callers still holding the entry object:
                        // they now see it empty.
                        entry.CachedImage = null;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the entry for this camera index and exact file name, creating an empty one if
        /// absent, and refreshes its access time so the sweep keeps it. The entry is returned
        /// outside the lock, so later reads and writes of its image are not guarded.
        /// </summary>
        public ImageCacheEntry GetCachedEntry(int cameraIndex, string filename)
        {
            ImageCacheEntry entry = null;
            lock (ImageCacheEntries)
            {
                entry = ImageCacheEntries.FirstOrDefault(e => e.CameraIndex == cameraIndex && e.Filename == filename);
                if (entry == null)
                {
                    entry = new ImageCacheEntry() { CameraIndex = cameraIndex, Filename = filename, CachedImage = null };
                    ImageCacheEntries.Add(entry);
                }
                entry.LastAccessTime = DateTime.Now;
            }

            return entry;
        }
    }

    /// <summary>
    /// CameraIndex and Filename form the lookup key, LastAccessTime drives expiry, and CachedImage
    /// may be null.
    /// </summary>
    public class ImageCacheEntry
    {
        internal int CameraIndex { get; set; }
        internal string Filename { get; set; }
        internal DateTime LastAccessTime { get; set; }
        internal BitmapImage CachedImage { get; set; }
    }

    public class ImageLoadedEventArgs : EventArgs
    {
        public int CameraIndex { get; set; }
        public FrameMarker FrameMarker { get; set; }
        public BitmapImage Image { get; set; }
    }
}
