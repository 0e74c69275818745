/*
 * Background loader that keeps photofinish frame images in memory only while some renderer uses
 * them. Renderers register and unregister per frame under a lock on the frame map. A background
 * thread polls every 100 ms, loading missing images for frames that have renderers and unloading
 * those that have none. When anything was loaded, it asks the UI thread to redraw all added
 * renderers. On a competition change it unloads every frame of the previous competition.
 */
using IDCam.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

class PhotofinishImageLoader
{
    /// <summary>
    /// Points to the most recently constructed loader.
    /// </summary>
    public static PhotofinishImageLoader Instance;
    private IDCam.App application;
    private IDCam.CameraManager cameraManager;
    /// <summary>
    /// Read and reset by the loader thread; when true, it forces a redraw pass even if nothing was
    /// loaded.
    /// </summary>
    private bool refreshRequested;
    private List<IDCam.PhotofinishFramesRenderer> renderers = new List<IDCam.PhotofinishFramesRenderer>();
    private Thread loaderThread;
    /// <summary>
    /// Maps each frame to the renderers showing it and is guarded by locking the dictionary itself.
    /// An empty set marks the frame's image for unloading on the next pass.
    /// </summary>
    private Dictionary<PhotofinishFrame, HashSet<IDCam.PhotofinishFramesRenderer>> frameRenderers = new Dictionary<PhotofinishFrame, HashSet<IDCam.PhotofinishFramesRenderer>>();
    private IDCam.Competition lastCompetition;
        
    internal PhotofinishImageLoader()
    {
        this.application = Application.Current as IDCam.App;
        this.cameraManager = this.application.CameraManager;
        Instance = this;
        this.loaderThread = new Thread(Run);
        // As a background thread, it doesn't keep the process alive after the UI exits.
        this.loaderThread.IsBackground = true;
        this.loaderThread.Start();
    }
    
    public void Clear()
    {
        lock (this.frameRenderers)
        {
            // Drops all registrations only. Images already loaded stay loaded, because the loop
            // only visits frames still in the map.
            this.frameRenderers.Clear();
        }
    }

    internal List<IDCam.PhotofinishFramesRenderer> Renderers
    {
        get => this.renderers;

        set => this.renderers = value;
    }

    internal void AddRenderer(IDCam.PhotofinishFramesRenderer renderer)
    {
        // The list is not locked; RefreshRenderers iterates it on the UI thread.
        this.Renderers.Add(renderer);
    }

    private void Run()
    {
        while (true)
        {
            // With the setting off, the loop idles without touching the competition or the lock.
            if (!this.application.Settings.EnableOptiC3Photofinish)
            {
                Thread.Sleep(100);
                continue;
            }
            try
            {
                bool load = false;
                var comp = this.cameraManager.Competition;
                
                // if competition was set now or we no longer in competition
                if ((comp != lastCompetition || comp == null) && lastCompetition != null)
                {
                    // clear all render data 
                    
                    List<PhotofinishFrame> frames;
                    // Snapshotting under the frame list's lock lets the unloading run without
                    // holding it. While no competition is set, lastCompetition isn't updated, so
                    // this unload repeats on every pass.
                    lock (lastCompetition.PhotofinishFrames)
                    {
                        frames = lastCompetition.PhotofinishFrames.ToList();
                    }
                    frames.ForEach(x => x.UnloadImage());
                }

                if (comp != null)
                {
                    lock (this.frameRenderers)
                    {
                        foreach (KeyValuePair<PhotofinishFrame, HashSet<IDCam.PhotofinishFramesRenderer>> pair in this
                                     .frameRenderers)
                        {
                            bool hasRenderers = pair.Value.Any<IDCam.PhotofinishFramesRenderer>();
                            if (hasRenderers)
                            {
                                bool imageMissing = pair.Key.Image == null;
                                if (imageMissing)
                                {
                                    try
                                    {
                                        // The image source is chosen from the static
                                        // CurrentCompetition, not from comp.
                                        if (IDCam.Competition.CurrentCompetition.UsesDatabaseForImages)
                                        {
                                            pair.Key.LoadImageFromDatabase(
                                                this.application.Settings.PhotofinishOffsetXFromCenter);
                                        }
                                        else
                                        {
                                            pair.Key.LoadImageFromFilesystem(
                                                this.application.Settings.PhotofinishOffsetXFromCenter);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    // Set whether or not loading succeeded, since exceptions are
                                    // swallowed. A frame whose Image stays null triggers a redraw
                                    // and is retried on the next pass.
                                    load = true;
                                }
                            }
                            else
                            {
                                // Frames emptied by Unregister stay in the map with empty sets, so
                                // they get this call on every pass.
                                pair.Key.UnloadImage();
                            }
                        }
                    }

                    if (load || refreshRequested)
                    {
                        // InvalidateVisual must run on the UI thread. Invoke blocks the loader
                        // until the redraw request is done.
                        this.application.Dispatcher.Invoke(new Action(RefreshRenderers));
                        load = false;
                        refreshRequested = false;
                    }

                    this.lastCompetition = comp;
                }
            }
            catch (TaskCanceledException)
            {
                // Dispatcher.Invoke can throw this when the dispatcher shuts down, which ends the
                // loader loop.
                break;
            }
            catch (ThreadAbortException)
            {
                break;
            }

            Thread.Sleep(100);
        }
    }

    internal void Register(IDCam.PhotofinishFramesRenderer re, PhotofinishFrame fr)
    {
        lock (this.frameRenderers)
        {
            bool isNewFrame = !this.frameRenderers.ContainsKey(fr);
            if (isNewFrame)
            {
                this.frameRenderers.Add(fr, new HashSet<IDCam.PhotofinishFramesRenderer>());
            }

            // The set ignores duplicates, so registering the same renderer twice for a frame keeps
            // one entry.
            this.frameRenderers[fr].Add(re);
        }
    }

    internal void Unregister(IDCam.PhotofinishFramesRenderer re, PhotofinishFrame fr)
    {
        lock (this.frameRenderers)
        {
            bool isKnownFrame = this.frameRenderers.ContainsKey(fr);
            if (isKnownFrame)
            {
                this.frameRenderers[fr].Remove(re);
                // Unloads at once, even if other renderers remain registered for the frame. The
                // loop reloads it on its next pass while the set is non-empty.
                fr.UnloadImage();
            }
        }
    }

    private void RefreshRenderers()
    {
        // Invoked through the dispatcher, so each renderer is invalidated on the UI thread.
        this.Renderers.ForEach(delegate(IDCam.PhotofinishFramesRenderer x) { x.InvalidateVisual(); });
    }
}
