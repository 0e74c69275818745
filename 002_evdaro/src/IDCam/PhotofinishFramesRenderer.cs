using evdaro;
using evdaro.Assorted;
using evdaro.Competition;
using IDCam.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace IDCam
{
    internal class PhotofinishFramesRenderer : Canvas
    {
        private App app;
        private CameraManager cameraManager;
        private PhotofinishImageLoader photofinishFramesCollector;
        private bool onlyRedrawCursor = false;
        private Rectangle photofinishCursor;
        private Rectangle selectedFrameMarkerPhotofinishCursor;
        private static EventHandler<GoToPointEventArgs> goToTimestamp;
        private LinearGradientBrush whiteSmokeAndWhiteBrush;
        private Time previousPhotofinishCursorTime;
        private static EventHandler<CursorChangedEventArgs> cursorChanged;
        private bool isDrawing = false;
        private EventHandler renderingCompleted;
        private int renderedImagesCount;

        // We need mapping between frame names and X-axis offset
        public Dictionary<string, double> FilenameOffsets { get; set; } = new Dictionary<string, double>();


        // MARK:- AFFECTS RENDERING

        /// <summary>
        /// Constructor.
        /// </summary>
        public PhotofinishFramesRenderer()
        {

        }


        /// <summary>
        /// Inits the renderer.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            // App must be set before anything below, since the cursor brushes read its settings.
            app = System.Windows.Application.Current as App;
            base.OnInitialized(e);

            cameraManager = app.CameraManager;
            photofinishFramesCollector = PhotofinishImageLoader.Instance ?? new PhotofinishImageLoader();
            // The collector is given this renderer so it can be told which frames are needed or
            // not during rendering.
            photofinishFramesCollector.AddRenderer(this);

            renderLinearGradientBrush();
            // The cursors are created before the static events are subscribed, because the
            // handlers move photofinishCursor.
            renderPhotofinishCursor();
            renderSelectedFrameMarkerPhotofinishCursor();

            this.DataContextChanged += PhotofinishFramesRenderer_DataContextChanged;

            this.InvalidateVisual();

            // Listen for cursor changes
            CursorChanged += CanvasKitchen_CursorChanged;
            // Subscribing to static events keeps this renderer reachable for the life of the
            // process.
            GoToTimestamp += PhotofinishView_GoToTimestamp;
        }

        private void PhotofinishView_GoToTimestamp(object sender, GoToPointEventArgs e)
        {
            // Centres on points sent from other renderers only; the sender already shows its own
            // point.
            if (sender != this)
            {
                CenterOnTimestamp(e.Time);
                CenterOnVerticalPoint(e.OffsetY);
            }
        }

        private void CanvasKitchen_CursorChanged(object sender, CursorChangedEventArgs e)
        {
            if (sender != this)
            {
                // Force cursor redraw
                onlyRedrawCursor = true;
                renderPhotofinishCursor(e.Time);
            }
        }

        private void renderPhotofinishCursor()
        {
            Brush brush = new SolidColorBrush(Colors.LightGreen);
            try {
                // A missing or invalid colour setting leaves the default light green.
                brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(app.Settings.PhotofinishCursorColor));
            } catch (Exception) {}

            photofinishCursor = new Rectangle
            {
                Fill = brush,
                Width = 1
            };

            // The cursor always spans the canvas height.
            photofinishCursor.SetBinding(HeightProperty, new System.Windows.Data.Binding(nameof(ActualHeight)) { Source = this });
            Children.Add(photofinishCursor);
            photofinishCursor.Visibility = Visibility.Collapsed;
            // Starts hidden at x 200, so MoveRight has a defined starting position before the
            // first placement.
            Canvas.SetLeft(photofinishCursor, 200);
        }

        private void renderSelectedFrameMarkerPhotofinishCursor()
        {
            Brush brush = new SolidColorBrush(Colors.WhiteSmoke);
            try
            {
                brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(app.Settings.PhotofinishLineColor));
            }
            catch (Exception) { }

            selectedFrameMarkerPhotofinishCursor = new Rectangle
            {
                Fill = brush,
                Width = 1
            };

            selectedFrameMarkerPhotofinishCursor.SetBinding(HeightProperty, new System.Windows.Data.Binding(nameof(ActualHeight)) { Source = this });
            Children.Add(selectedFrameMarkerPhotofinishCursor);
        }

        /// <summary>
        /// Calls GoToTimestamp event for the time and vertical offset at given point.
        /// </summary>
        /// <param name="cursorPoint"></param>
        public void TmpMakeAwayWithUnused(Point cursorPoint)
        {
            Time time = TimeFromPhotofinishFramesPosition(cursorPoint);
            double offsetY = OffsetYFromPhotofinishFramesPosition(cursorPoint);

            // Broadcast to all renderers except this one, which skip their own events.
            goToTimestamp?.Invoke(this, new GoToPointEventArgs(time, offsetY));
        }

        /// <summary>
        /// Sets default brushes.
        /// </summary>
        private void renderLinearGradientBrush()
        {
            whiteSmokeAndWhiteBrush = new LinearGradientBrush();
            whiteSmokeAndWhiteBrush.StartPoint = new Point(8, 8);
            whiteSmokeAndWhiteBrush.EndPoint = new Point(0, 0);
            whiteSmokeAndWhiteBrush.MappingMode = BrushMappingMode.Absolute;
            whiteSmokeAndWhiteBrush.SpreadMethod = GradientSpreadMethod.Repeat;
            whiteSmokeAndWhiteBrush.GradientStops.Add(new GradientStop(Colors.White, 0.0));
            whiteSmokeAndWhiteBrush.GradientStops.Add(new GradientStop(Colors.White, 0.5));
            whiteSmokeAndWhiteBrush.GradientStops.Add(new GradientStop(Colors.WhiteSmoke, 0.5));
            whiteSmokeAndWhiteBrush.GradientStops.Add(new GradientStop(Colors.WhiteSmoke, 1));
        }

        /// <summary>
        /// Catches change to DataContext.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhotofinishFramesRenderer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Should move images from right to left?
        /// </summary>
        public bool ArrivalFromLeft
        {
            get { return (System.Windows.Application.Current as App).Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromLeft; }
        }

        /// <summary>
        /// Draws the strip in content units (one unit per frame line horizontally, one per pixel
        /// row vertically), then scales by Zoom and shifts by OffsetX/OffsetY. Nothing is drawn
        /// until a competition exists.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (app.CameraManager.Competition == null)
            {
                return;
            }

            // Rendered images count
            int i = 0;

            Stopwatch.Start("");

            // Prevent unncessary refreshes
            isDrawing = true;

            // Repeating 8-unit white and white-smoke stripe behind the frames, so gaps and areas
            // past the last frame stay visible as background.
            dc.DrawRectangle(whiteSmokeAndWhiteBrush, null, new System.Windows.Rect(0, 0, ActualWidth, ActualHeight));

            if (DataContext is FrameMarker)
            {
                List<PhotofinishFrame> frames = getAllPhotofinishFrames();

                // ImagesHeight is the tallest frame; with no frames, or only zero-height ones,
                // 1080 is used so the vertical viewport math below always has a positive height.
                ImagesWidth = frames.Sum(f => f.Lines);
                ImagesHeight = frames.Select(f => f.Height).DefaultIfEmpty(0).Max();

                // No images?
                if (ImagesHeight <= 0)
                {
                    ImagesHeight = 1080;
                }

                // The viewport is measured in content units: at Zoom 2 a 800-wide canvas shows 400
                // lines.
                ViewportWidth = ActualWidth * 1 / Zoom;
                ViewportHeight = ActualHeight * 1 / Zoom;

                ViewportMaximumWidth = ImagesWidth - ViewportWidth;
                ViewportMaximumHeight = ImagesHeight - ViewportHeight;

                // The clamps run in this order on purpose. When the content is narrower than the
                // viewport, the maximum is negative, the first clamp makes the offset negative and
                // the later checks pin it to 0, so short content always starts at the left edge.
                if (OffsetX > ViewportMaximumWidth)
                {
                    OffsetX = ViewportMaximumWidth;
                }

                if (OffsetX < 0)
                {
                    OffsetX = 0;
                }

                if (ViewportMaximumWidth < 0)
                {
                    OffsetX = 0;
                }

                // Same clamping rule vertically: OffsetY stays within 0 and ViewportMaximumHeight,
                // or is 0 when the content is shorter than the viewport.
                if (OffsetY > ViewportMaximumHeight)
                {
                    OffsetY = ViewportMaximumHeight;
                }

                if (OffsetY < 0)
                {
                    OffsetY = 0;
                }

                if (ViewportMaximumHeight < 0)
                {
                    OffsetY = 0;
                }

                // Scale
                dc.PushTransform(new ScaleTransform(Zoom, Zoom));

                // Translation
                dc.PushTransform(new TranslateTransform(-1 * OffsetX, -1 * OffsetY));

                // Viewport
                System.Windows.Rect viewport = new System.Windows.Rect(OffsetX, 0, ViewportWidth, ViewportHeight);

                int x = 0;
                this.renderedImagesCount = 0;
                i = 0;

                // Our collection is sorted by arrival order and we need images to appear as soon as we have them, so reversing to make them appear in correct order
                if (ArrivalFromLeft)
                {
                    frames.Reverse();
                }

                // Offsets are rebuilt on every render from the current batch, so time/position
                // conversion only works for frames in the current batch, in the order they were
                // drawn.
                FilenameOffsets.Clear();

                foreach (PhotofinishFrame frame in frames)
                {
                    // x is the running sum of Lines of earlier frames. For example, frames of 300
                    // and 200 lines sit at offsets 0 and 300.
                    FilenameOffsets[frame.FrameMarker.Filename] = x;

                    Rect rectangle = new Rect(x, 0, frame.Lines, frame.Height);

                    // Check if this rectangle is inside viewport and optionally handle cursor display as it's rendered this same way
                    if (viewport.IntersectsWith(rectangle))
                    {
                        this.renderedImagesCount++;

                        photofinishFramesCollector.Register(this, frame);

                        if (frame.Image != null)
                        {
                            // Counts only visible frames whose image is already loaded.
                            // RenderedImagesCount counts all visible frames.
                            i++;
                        }

                        // Guidelines
                        // With guidelines, WPF aligns to pixel corners instead of pixel centers, resulting in cleaner rendering
                        GuidelineSet guidelines = new GuidelineSet(new double[] { x, x + frame.Lines }, new double[] { 0, frame.Height });
                        dc.PushGuidelineSet(guidelines);

                        if (frame.Image != null)
                        {
                            BitmapSource bitmapSource = frame.Image;

                            // Mirrors the frame around its own centre, x + Lines / 2, so it stays
                            // in the same slot but runs the other way. A one-line frame looks the
                            // same mirrored, so it is skipped.
                            if (ArrivalFromLeft && frame.Lines > 1)
                            {
                                dc.PushTransform(new ScaleTransform(-1, 1, x + frame.Lines / 2, 0));
                            }

                            // Vertical stretch anchored at the top edge. Each Push here must be
                            // matched by the Pop further down under the same condition, in reverse
                            // order.
                            if (app.Settings.PhotofinishScaleY != 1)
                            {
                                dc.PushTransform(new ScaleTransform(1, app.Settings.PhotofinishScaleY, 0, 0));
                            }

                            if (app.Settings.PhotofinishBinning)
                            {
                                // Rounds bits up to whole bytes: 32 bpp gives 4, 24 bpp gives 3.
                                int bytesPerPixel = (bitmapSource.Format.BitsPerPixel + 7) / 8;

                                // The raw pixels are copied once per frame and cached on it, so
                                // later renders reuse them. The stride of one pixel means each row
                                // is read as a single-pixel-wide column.
                                if (frame.LineBytes == null)
                                {
                                    int imageSizeBytes = bitmapSource.PixelHeight * bitmapSource.PixelWidth * bytesPerPixel;
                                    frame.LineBytes = new byte[imageSizeBytes];
                                    bitmapSource.CopyPixels(frame.LineBytes, bytesPerPixel, 0);
                                }

                                // Output has half the rows. Rows 2k and 2k+1 are added channel by
                                // channel into row k and capped at 255. For example, blue 200 and
                                // 100 give 255, and 40 and 30 give 70.
                                byte[] pixels2 = new byte[4 * (bitmapSource.PixelHeight / 2)];
                                WriteableBitmap newBmp = new WriteableBitmap(1, bitmapSource.PixelHeight / 2, 96, 96, PixelFormats.Bgr32, null);
                                byte previousB = 0, previousG = 0, previousR = 0;

                                // Reads four bytes per row (B, G, R, A). This matches the Bgr32
                                // output below; any index past the cached buffer throws and is
                                // swallowed per row, leaving that output row black.
                                for (int l = 0; l < bitmapSource.PixelHeight; l++)
                                {
                                    try
                                    {
                                        int linePos = l * bytesPerPixel;

                                        byte b = frame.LineBytes[linePos];
                                        byte g = frame.LineBytes[linePos + 1];
                                        byte r = frame.LineBytes[linePos + 2];
                                        byte a = frame.LineBytes[linePos + 3];

                                        // Only odd rows write, pairing with the row stored just
                                        // before. With an odd row count, the last row is never
                                        // written.
                                        if (l % 2 == 1)
                                        {
                                            int pos = (l - 1) / 2 * 4;
                                            pixels2[pos] = (byte)Math.Min(255, b + previousB);
                                            pixels2[pos + 1] = (byte)Math.Min(255, g + previousG);
                                            pixels2[pos + 2] = (byte)Math.Min(255, r + previousR);
                                            pixels2[pos + 3] = 255;
                                        }

                                        previousB = b;
                                        previousG = g;
                                        previousR = r;
                                    }
                                    catch (Exception e) { }
                                }

                                newBmp.WritePixels(new Int32Rect(0, 0, 1, bitmapSource.PixelHeight / 2), pixels2, 4, 0);
                                // The binned image is drawn at half the frame height, before the
                                // PhotofinishScaleY transform is popped.
                                dc.DrawImage(newBmp, new Rect(x, 0, frame.Lines, frame.Height / 2));
                            } else
                            {
                                try
                                {
                                    dc.DrawImage(bitmapSource, new Rect(x, 0, frame.Lines, frame.Height));
                                } catch (Exception e) { }
                            }

                            // Pops happen in reverse push order: Y scale first, then the mirror.
                            if (app.Settings.PhotofinishScaleY != 1)
                            {
                                dc.Pop();
                            }

                            if (ArrivalFromLeft && frame.Lines > 1)
                            {
                                dc.Pop();
                            }
                        } else
                        {
                            // Render placeholders
                            dc.DrawRectangle(new SolidColorBrush(Colors.DarkGray), null, new Rect(x, 0, frame.Lines, frame.Height));
                        }

                        // Matches PushGuidelineSet above. It must come after the image transforms
                        // are popped, or later frames would inherit a transform.
                        dc.Pop(); // Guidelines
                    } else
                    {
                        dc.DrawRectangle(new SolidColorBrush(Colors.Red), null, new Rect(x, 0, frame.Lines, frame.Height));
                        photofinishFramesCollector.Unregister(this, frame);
                    }

                    // Advances by the frame width in lines, whether the frame was drawn or not.
                    x += frame.Lines;
                }
            }

            // Child elements are placed in screen coordinates, so after every offset or zoom
            // change they are moved to match the new OffsetX and Zoom.
            foreach (UIElement child in Children)
            {
                if (child == photofinishCursor)
                {
                    renderPhotofinishCursor(this.previousPhotofinishCursorTime);
                } else if (child == selectedFrameMarkerPhotofinishCursor)
                {
                    // The selected-frame line follows the competition's selected marker; with no
                    // selection it is hidden.
                    renderSelectedFrameMarkerPhotofinishCursor(app.CameraManager.Competition.SelectedFrameMarker?.Timestamp);
                } else if (child is FrameworkElement element)
                {
                    object tag = element.Tag;
                    if (tag is PhotofinishLineOverlay)
                    {
                        PhotofinishLineOverlay overlay = tag as PhotofinishLineOverlay;
                        Time overlayTime = overlay.Time;
                        // Overlays keep their time and only their X is recomputed, so pasted lines
                        // stay on the same instant while scrolling.
                        overlay.SetX(PointFromTimestamp(overlayTime).X);
                    }
                }
            }

            isDrawing = false;

            // Set when another renderer moved the cursor during this pass; the cursor is
            // positioned again with the final offsets of this render.
            if (onlyRedrawCursor)
            {
                renderPhotofinishCursor(this.previousPhotofinishCursorTime);
                onlyRedrawCursor = false;
            }

            // Raised after every render and after each cursor move, so listeners may refresh their
            // displays.
            notifyRenderingComplete();
        }

        /// <summary>
        /// Grabs a batch of frames around the selected frame to use in rendering.
        /// </summary>
        /// <returns></returns>
        private List<PhotofinishFrame> getAllPhotofinishFrames()
        {
            // Returns at most 100 frames: up to 50 before the selected index and the rest after.
            // For example, index 10 gives items 0 to 99, and index 200 gives items 150 to 249.
            List<PhotofinishFrame> framesToRender = new List<PhotofinishFrame>();

            lock (app.CameraManager.Competition.Frames)
            {
                // Get a batch of frames to render, convert to PhotofinishFrame
                int batchCount = 100;
                int startIndex = app.CameraManager.Competition.SelectedFrameMarkerIndex;

                foreach (FrameMarker frameMarker in app.CameraManager.Competition.Frames.Skip(Math.Max(0, startIndex - (batchCount / 2))).Take(batchCount).ToList())
                {
                    // Reuses the cached PhotofinishFrame for a marker, so loaded images survive
                    // between renders. New ones are added and the cache is kept sorted by
                    // timestamp, which the timestamp lookups depend on.
                    PhotofinishFrame newlyloadedFrame = cameraManager.Competition.PhotofinishFrames.FirstOrDefault(f => f.FrameMarker == frameMarker);

                    if (newlyloadedFrame == null)
                    {
                        newlyloadedFrame = new PhotofinishFrame(app.CameraManager.Competition, frameMarker);
                        cameraManager.Competition.PhotofinishFrames.Add(newlyloadedFrame);
                        cameraManager.Competition.PhotofinishFrames = cameraManager.Competition.PhotofinishFrames.OrderBy(f => f.Timestamp.Value).ToList();
                    }

                    framesToRender.Add(newlyloadedFrame);
                }
            }

            return framesToRender;
        }

        /// <summary>
        /// Creates marker for clicking/pasting.
        /// </summary>
        /// <param name="timestamp"></param>
        internal void CreatePhotofinishLineOverlay(Time timestamp)
        {
            // The overlay receives this renderer in its constructor; its X is then kept in sync by
            // OnRender through its Tag.
            PhotofinishLineOverlay overlay = new PhotofinishLineOverlay(this, timestamp.ToString());
            overlay.Time = timestamp;
        }

        /// <summary>
        /// Renders photofinish cursor at given x.
        /// </summary>
        /// <param name="timestamp"></param>
        private void renderPhotofinishCursor(Time timestamp)
        {
            // The time is stored even when it cannot be shown, so the cursor appears again at the
            // same time once its frame enters the batch.
            this.previousPhotofinishCursorTime = timestamp;
            Point point = PointFromTimestamp(timestamp);
            double x = point.X;

            // NaN means the time does not fall in any frame in the current batch, so the cursor is
            // hidden rather than left at a stale position.
            if (!double.IsNaN(point.X))
            {
                Canvas.SetLeft(photofinishCursor, x);
                photofinishCursor.Visibility = Visibility.Visible;
            } else
            {
                photofinishCursor.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Renders second photofinish cursor.
        /// </summary>
        /// <param name="timestamp"></param>
        private void renderSelectedFrameMarkerPhotofinishCursor(Time timestamp)
        {
            if (timestamp != null)
            {
                Point point = PointFromTimestamp(timestamp);
                double x = point.X;

                if (!double.IsNaN(point.X))
                {
                    Canvas.SetLeft(selectedFrameMarkerPhotofinishCursor, x);
                    selectedFrameMarkerPhotofinishCursor.Visibility = Visibility.Visible;
                }
                else
                {
                    selectedFrameMarkerPhotofinishCursor.Visibility = Visibility.Collapsed;
                }
            } else
            {
                selectedFrameMarkerPhotofinishCursor.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Calculates renderer point from timestamp
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        private Point PointFromTimestamp(Time timestamp)
        {
            // Converts content position to screen: (relative - OffsetX) * Zoom. For example,
            // relative 325, OffsetX 100 and Zoom 2 give 450.
            Point relativePoint = RelativePointFromTimestamp(timestamp);
            if (!double.IsNaN(relativePoint.X))
            {
                // Move by offset = how much user has horizontally scrolled
                relativePoint.X -= OffsetX;
                relativePoint.X *= Zoom;
            }
            return relativePoint;
        }

        /// <summary>
        /// Calculates a RELATIVE offset to the start of the timeline, taking into account the zoom.
        /// Therefore, a NORMALIZED point is returned: its X value cannot be directly mapped on screen if the content is scrolled.
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        private Point RelativePointFromTimestamp(Time timestamp)
        {
            // NaN in both coordinates means "not placeable". Y is always NaN here, since only X is
            // computed.
            Point point = new Point(double.NaN, double.NaN);

            if (timestamp != null)
            {
                Competition competition = app.CameraManager?.Competition;
                if (competition != null)
                {
                    PhotofinishFrame frame;

                    lock (competition.PhotofinishFrames)
                    {
                        // Takes the latest frame starting at or before the timestamp. This relies
                        // on PhotofinishFrames being sorted by timestamp.
                        frame = competition.PhotofinishFrames.LastOrDefault(f => f.Timestamp <= timestamp);

                        if (frame == null)
                        {
                            // A timestamp might be either before image start (= current frame start, will be > 0) or after image end (= end of a completed frame), 
                            // in which case we'll fall back to starting frame, lightly extending the timeline 
                            frame = competition.PhotofinishFrames.FirstOrDefault();
                        }
                    }

                    if (frame != null)
                    {
                        // A frame spans Lines ticks of 1/10000 precision, one tick per line. Which
                        // end counts as the start flips with arrival direction, matching the
                        // mirrored drawing.
                        Time endTime = frame.Timestamp + new Time(frame.Lines, Precision.p1_10000);
                        Time startTime = ArrivalFromLeft ? endTime : frame.Timestamp;
                        Time timeAtCompletionEnd = ArrivalFromLeft ? frame.Timestamp : endTime;

                        // Frames outside the current batch have no offset, so X stays NaN.
                        if (FilenameOffsets.ContainsKey(frame.FrameMarker.Filename))
                        {
                            double lines2;

                            lines2 = FilenameOffsets[frame.FrameMarker.Filename];
                            // Distance from the start, in lines, added to the frame's offset. For
                            // example, offset 300 and a time 25 ticks after the start give 325.
                            // The absolute value handles the mirrored case, where the start is the
                            // later end.
                            lines2 += Math.Abs((timestamp - startTime).Value);

                            point.X = lines2;
                        }
                    }
                }
            }

            return point;
        }

        /// <summary>
        /// Calculates vertical offset for clicking to GoToTimestamp event args.
        /// </summary>
        /// <param name="cursorPoint"></param>
        /// <returns></returns>
        private double OffsetYFromPhotofinishFramesPosition(Point cursorPoint)
        {
            // Vertical offset passed on to the GoToTimestamp handlers.
            return (cursorPoint.Y - OffsetY) * 1d / Zoom;
        }

        /// <summary>
        /// Gets current timestamp.
        /// </summary>
        public Time currentTime
        {
            get { return previousPhotofinishCursorTime; }
            set { previousPhotofinishCursorTime = value; }
        }

        /// <summary>
        /// Repositions photofinish cursor in the view.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="willFireTimeChangedEvent"></param>
        internal void SetPhotofinishCursorPosition(Point position, bool willFireTimeChangedEvent)
        {
            Canvas.SetLeft(photofinishCursor, position.X);
            photofinishCursor.Visibility = Visibility.Visible;
            if (app.CameraManager.Competition != null)
            {
                // The time comes from the screen position, not from the cursor's Canvas.Left, so
                // both must be given in the same screen coordinates.
                currentTime = TimeFromPhotofinishFramesPosition(position);
                // Raised before the cursor event, so listeners refresh even when
                // willFireTimeChangedEvent is false.
                notifyRenderingComplete();
                if (willFireTimeChangedEvent)
                {
                    NotifyCursorChanged(currentTime);
                }
            }
        }

        /// <summary>
        /// Calculates timestamp of given point in frame.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        internal Time TimeFromPhotofinishFramesPosition(Point point) //(in COMPETITION timeline)
        {
            Time newTime = Time.Zero;

            if (app.CameraManager.Competition != null)
            {
                // Inverse of PointFromTimestamp: screen X 450 at Zoom 2 and OffsetX 100 gives line
                // 325.
                double lines = point.X * 1d / Zoom + OffsetX;

                PhotofinishFrame frame;

                lock (app.CameraManager.Competition.PhotofinishFrames)
                {
                    List<PhotofinishFrame> frames = app.CameraManager.Competition.PhotofinishFrames;

                    // Find the first frame that is either already started (i.e. has timestamp < timestamp) or has anchor < timestamp
                    if (ArrivalFromLeft)
                    {
                        // Started?
                        frame = frames.FirstOrDefault(f => FilenameOffsets.ContainsKey(f.FrameMarker.Filename) && FilenameOffsets[f.FrameMarker.Filename] <= lines);
                    }
                    else
                    {
                        // Anchored?
                        frame = frames.LastOrDefault(f => FilenameOffsets.ContainsKey(f.FrameMarker.Filename) && FilenameOffsets[f.FrameMarker.Filename] <= lines);
                    }
                }

                // Positions past the end of the found frame, or before any frame, give Time.Zero
                // instead of a time.
                if (frame != null && lines <= FilenameOffsets[frame.FrameMarker.Filename] + frame.Lines)
                {
                    Time anchor = frame.Timestamp;
                    double delta = lines - FilenameOffsets[frame.FrameMarker.Filename];

                    if (ArrivalFromLeft) {
                        // In mirrored frames, time runs right to left, so the distance is counted
                        // from the frame's right edge.
                        delta = frame.Lines - delta;
                    }

                    // Truncated to whole lines, so every position within one line maps to the same
                    // tick.
                    int deltaInt = (int)delta;

                    newTime = anchor + new Time(deltaInt, Precision.p1_10000);
                }
            }

            return newTime;
        }

        /// <summary>
        /// Static event shared by all renderers. Add and remove retry with CompareExchange until no
        /// other thread has swapped the delegate in between, so concurrent subscriptions are not
        /// lost.
        /// </summary>
        public static event EventHandler<GoToPointEventArgs> GoToTimestamp
        {
            add
            {
                EventHandler<GoToPointEventArgs> handler = goToTimestamp;
                EventHandler<GoToPointEventArgs> comparand;

                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref goToTimestamp, (EventHandler<GoToPointEventArgs>)Delegate.Combine(comparand, value), comparand);
                } while (handler != comparand);
            }
            remove
            {
                EventHandler<GoToPointEventArgs> handler = goToTimestamp;
                EventHandler<GoToPointEventArgs> comparand;

                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref goToTimestamp, (EventHandler<GoToPointEventArgs>)Delegate.Remove(comparand, value), comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// Static as well: every renderer receives cursor changes from all others; handlers skip
        /// those they sent themselves.
        /// </summary>
        public static event EventHandler<CursorChangedEventArgs> CursorChanged
        {
            add
            {
                EventHandler<CursorChangedEventArgs> handler = cursorChanged;
                EventHandler<CursorChangedEventArgs> comparand;

                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref cursorChanged, (EventHandler<CursorChangedEventArgs>)Delegate.Combine(comparand, value), comparand);
                } while (handler != comparand);
            }
            remove
            {
                EventHandler<CursorChangedEventArgs> handler = cursorChanged;
                EventHandler<CursorChangedEventArgs> comparand;

                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref cursorChanged, (EventHandler<CursorChangedEventArgs>)Delegate.Remove(comparand, value), comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// Fires time changed notification to the owner.
        /// </summary>
        public void NotifyCursorChanged(Time time)
        {
            cursorChanged?.Invoke(this, new CursorChangedEventArgs(time));
        }

        /// <summary>
        /// Moves the photofinish cursor one pixel to the right or to the left.
        /// </summary>
        /// <param name="toMoveRight"></param>
        internal void MoveRight(bool toMoveRight)
        {
            double left = Canvas.GetLeft(photofinishCursor);

            // Moving left stops at x 0; moving right has no upper limit here. Y is NaN because
            // only X is used to find the time.
            if (toMoveRight || left > 0)
            {
                SetPhotofinishCursorPosition(new Point(left + (toMoveRight ? 1 : -1), double.NaN), true);
            }
        }

        /// <summary>
        /// Runs a batch of changes without redrawing in between, then redraws once.
        /// </summary>
        internal void ProcessRenderingBatch(Action<PhotofinishFramesRenderer> e)
        {
            // InvalidateVisual is suppressed while the action runs, so several property changes
            // produce a single redraw at the end.
            isDrawing = true;
            e(this);
            isDrawing = false;
            InvalidateVisual();
        }

        /// <summary>
        /// Telling WPF that this canvas should be rendered.
        /// </summary>
        internal new void InvalidateVisual()
        {
            // Hides the base method; calls made through a base-class reference still bypass this
            // check.
            if (!isDrawing)
            {
                base.InvalidateVisual();
            }
        }

        /// <summary>
        /// Fired when rendering has been completed
        /// </summary>
        public event EventHandler RenderingCompleted
        {
            add
            {
                EventHandler handler = renderingCompleted;
                EventHandler comparand;

                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref renderingCompleted, (EventHandler)Delegate.Combine(comparand, value), comparand);
                } while (handler != comparand);
            }
            remove
            {
                EventHandler handler = renderingCompleted;
                EventHandler comparand;

                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref renderingCompleted, (EventHandler)Delegate.Remove(comparand, value), comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// Notify listeners that rendering has completed to remind GUI that it needs updates now.
        /// </summary>
        private void notifyRenderingComplete()
        {
            // Listeners receive null instead of EventArgs.Empty.
            renderingCompleted?.Invoke(this, null);
        }

        /// <summary>
        /// Published information about how many images were rendered in total.
        /// </summary>
        public int RenderedImagesCount
        {
            get { return renderedImagesCount; }
            set { renderedImagesCount = value; }
        }

        /// <summary>
        /// Every registered property below shares this callback, so setting any of them schedules a
        /// redraw unless isDrawing is set.
        /// </summary>
        private static void ZoomOrOffsetPropertyHasChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PhotofinishFramesRenderer)d).InvalidateVisual();
        }

        /// <summary>
        /// How much to scale horizontally and vertically set to 1.
        /// </summary>
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        /// <summary>
        /// Delta point relative to total size that is on the top-left position of the viewport.
        /// </summary>
        public double OffsetX
        {
            get { return (double)GetValue(OffsetXProperty); }
            set { SetValue(OffsetXProperty, value); }
        }

        /// <summary>
        /// Delta point relative to total size that is on the top-left position of the viewport.
        /// </summary>
        public double OffsetY
        {
            get { return (double)GetValue(OffsetYProperty); }
            set { SetValue(OffsetYProperty, value); }
        }

        /// <summary>
        /// How wide is the image in total.
        /// </summary>
        public double ImagesWidth
        {
            get { return (double)GetValue(ImagesWidthProperty); }
            set { SetValue(ImagesWidthProperty, value); }
        }

        /// <summary>
        /// How high is the image in total.
        /// </summary>
        public double ImagesHeight
        {
            get { return (double)GetValue(ImagesHeightProperty); }
            set { SetValue(ImagesHeightProperty, value); }
        }

        /// <summary>
        /// How wide is the viewport.
        /// </summary>
        public double ViewportWidth
        {
            get { return (double)GetValue(ViewportWidthProperty); }
            set { SetValue(ViewportWidthProperty, value); }
        }

        /// <summary>
        /// How high is the viewport.
        /// </summary>
        public double ViewportHeight
        {
            get { return (double)GetValue(ViewportHeightProperty); }
            set { SetValue(ViewportHeightProperty, value); }
        }

        /// <summary>
        /// ImageWidth minus ViewportWidth
        /// </summary>
        public double ViewportMaximumWidth
        {
            get { return (double)GetValue(ViewportMaximumWidthProperty); }
            set { SetValue(ViewportMaximumWidthProperty, value); }
        }

        /// <summary>
        /// ImageHeight minus ViewportHeight
        /// </summary>
        public double ViewportMaximumHeight
        {
            get { return (double)GetValue(ViewportMaximumHeightProperty); }
            set { SetValue(ViewportMaximumHeightProperty, value); }
        }

        internal void ZoomToFit()
        {
            // ViewportHeight equals ActualHeight / Zoom, so this gives ActualHeight /
            // ImagesHeight. For example, 540 / 1080 gives 0.5. It uses the viewport from the last
            // render.
            Zoom = ViewportHeight * Zoom / ImagesHeight;
        }

        internal void ActualSize()
        {
            Zoom = 1;
        }

        /// <summary>
        /// The cursor's time in milliseconds of the day (0 before the cursor is placed).
        /// </summary>
        public double ActualMilliseconds
        {
            get { return currentTime == null ? 0 : currentTime.ToTimeSpan().TotalMilliseconds; }
        }

        /// <summary>
        /// Shown in the info line of the photofinish pane.
        /// </summary>
        public bool LiveMode { get; set; }

        /// <summary>
        /// Doubles the zoom, up to the wheel's limit of 20.
        /// </summary>
        internal void ZoomIn()
        {
            Zoom = Math.Min(20, Zoom * 2);
        }

        /// <summary>
        /// Halves the zoom, down to the wheel's lowest 0.05.
        /// </summary>
        internal void ZoomOut()
        {
            Zoom = Math.Max(0.05, Zoom / 2);
        }

        /// <summary>
        /// Selects the competition's frame at the given time of day (milliseconds).
        /// </summary>
        internal void UpdateCompetition(double milliseconds)
        {
            app.CameraManager.Competition?.GoToNextFrame(Time.FromTimeSpan(TimeSpan.FromMilliseconds(milliseconds)));
        }

        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(nameof(Zoom), typeof(double), typeof(PhotofinishFramesRenderer), new FrameworkPropertyMetadata(1d, new PropertyChangedCallback(ZoomOrOffsetPropertyHasChanged)));
        public static readonly DependencyProperty OffsetXProperty = DependencyProperty.Register(nameof(OffsetX), typeof(double), typeof(PhotofinishFramesRenderer), new FrameworkPropertyMetadata(0d, new PropertyChangedCallback(ZoomOrOffsetPropertyHasChanged)));
        public static readonly DependencyProperty OffsetYProperty = DependencyProperty.Register(nameof(OffsetY), typeof(double), typeof(PhotofinishFramesRenderer), new FrameworkPropertyMetadata(0d, new PropertyChangedCallback(ZoomOrOffsetPropertyHasChanged)));
        public static readonly DependencyProperty ImagesWidthProperty = DependencyProperty.Register(nameof(ImagesWidth), typeof(double), typeof(PhotofinishFramesRenderer), new FrameworkPropertyMetadata(0d, new PropertyChangedCallback(ZoomOrOffsetPropertyHasChanged)));
        public static readonly DependencyProperty ImagesHeightProperty = DependencyProperty.Register(nameof(ImagesHeight), typeof(double), typeof(PhotofinishFramesRenderer), new FrameworkPropertyMetadata(0d, new PropertyChangedCallback(ZoomOrOffsetPropertyHasChanged)));
        public static readonly DependencyProperty ViewportWidthProperty = DependencyProperty.Register(nameof(ViewportWidth), typeof(double), typeof(PhotofinishFramesRenderer), new FrameworkPropertyMetadata(0d, new PropertyChangedCallback(ZoomOrOffsetPropertyHasChanged)));
        public static readonly DependencyProperty ViewportHeightProperty = DependencyProperty.Register(nameof(ViewportHeight), typeof(double), typeof(PhotofinishFramesRenderer), new FrameworkPropertyMetadata(0d, new PropertyChangedCallback(ZoomOrOffsetPropertyHasChanged)));
        public static readonly DependencyProperty ViewportMaximumWidthProperty = DependencyProperty.Register(nameof(ViewportMaximumWidth), typeof(double), typeof(PhotofinishFramesRenderer), new FrameworkPropertyMetadata(0d, new PropertyChangedCallback(ZoomOrOffsetPropertyHasChanged)));
        public static readonly DependencyProperty ViewportMaximumHeightProperty = DependencyProperty.Register(nameof(ViewportMaximumHeight), typeof(double), typeof(PhotofinishFramesRenderer), new FrameworkPropertyMetadata(0d, new PropertyChangedCallback(ZoomOrOffsetPropertyHasChanged)));

        /// <summary>
        /// Centers the photofinish frames on timestamp.
        /// </summary>
        /// <param name="timestamp"></param>
        private void CenterOnTimestamp(Time timestamp)
        {
            Point relativePoint = RelativePointFromTimestamp(timestamp);

            if (!double.IsNaN(relativePoint.X))
            {
                // Puts the time in the horizontal middle. OnRender clamps the offset into range
                // afterwards.
                OffsetX = relativePoint.X - ViewportWidth / 2;
                InvalidateVisual();
            }
        }

        private void CenterOnVerticalPoint(double y)
        {
            if (!double.IsNaN(y))
            {
                // Puts the given content Y in the vertical middle; clamped on the next render.
                OffsetY = y - ViewportHeight / 2;
                InvalidateVisual();
            }
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks if a property already matches a desired value,
        /// and if not, sets the property and triggers the change event with the given name.
        /// </summary>
        /// <typeparam name="T">The type of the property that has changed</typeparam>
        /// <param name="field">The field storing the property's value</param>
        /// <param name="value">The desired value for the property</param>
        /// <param name="name">The name of the property used to notify listeners</param>
        /// <returns>True if the value was changed, False if the existing value matched the desired value</returns>
        protected bool ChangePropertyWithNotify<T>(ref T field, T value, string name)
        {
            if (object.Equals(field, value)) return false;
            field = value;
            RaisePropertyChanged(name);
            return true;
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="name">The name of the property that has changed</param>
        public void RaisePropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
            // Every notified property change also asks for a redraw, subject to isDrawing.
            InvalidateVisual();
        }

        #endregion
    }

    internal class GoToPointEventArgs : EventArgs
    {
        public GoToPointEventArgs(Time time, double offsetY)
        {
            Time = time;
            OffsetY = offsetY;
        }

        public Time Time { get; }

        public double OffsetY { get; }
    }

    internal class CursorChangedEventArgs : EventArgs
    {
        public CursorChangedEventArgs(Time time)
        {
            Time = time;
        }

        public Time Time { get; }
    }

    /// <summary>
    /// A marked instant drawn as a vertical line over the renderer (its label as tooltip); the renderer finds it
    /// through the line's Tag and moves it with SetX on every render.
    /// </summary>
    internal class PhotofinishLineOverlay
    {
        readonly Rectangle line;

        public PhotofinishLineOverlay(PhotofinishFramesRenderer renderer, string text)
        {
            line = new Rectangle { Fill = Brushes.Red, Width = 1, ToolTip = text, Tag = this };
            line.SetBinding(FrameworkElement.HeightProperty, new System.Windows.Data.Binding(nameof(FrameworkElement.ActualHeight)) { Source = renderer });
            renderer.Children.Add(line);
        }

        public Time Time { get; set; }

        /// <summary>
        /// NaN (the time is outside the frames drawn now) hides the line.
        /// </summary>
        public void SetX(double x)
        {
            line.Visibility = double.IsNaN(x) ? Visibility.Collapsed : Visibility.Visible;
            if (!double.IsNaN(x))
                Canvas.SetLeft(line, x);
        }
    }
}
