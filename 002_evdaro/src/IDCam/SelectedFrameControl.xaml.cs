/*
 * A WPF user control shows one camera's selected frame from a FrameMarker set as its DataContext.
 * Changing the DataContext loads the frame's image, can set the competition target time, and fills
 * two slideshow strips with neighbouring frames of the same camera. The shared image cache's
 * ImageLoaded event supplies images that finish loading later; only events for this control's
 * camera index are shown, and the handler is attached in the constructor and on Loaded and
 * detached on Unloaded. Mouse wheel, button and keyboard-driven calls zoom, pan, step frames or
 * pick image points through one ScaleTransform and one TranslateTransform. Menu handlers edit
 * markers and save, export or print the frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml.Linq;
using evdaro.Competition;
using IDCam.Library;
using Microsoft.Win32;

namespace IDCam
{
    using evdaro;
    using evdaro.Competition;
    /// <summary>
    /// Interaction logic for SelectedFrameControl.xaml
    /// </summary>
    public partial class SelectedFrameControl : UserControl
    {
        /// <summary>
        /// The App instance read from Application.Current; it is fetched again in OnLoaded.
        /// </summary>
        private App _application;
        /// <summary>
        /// Selects which camera this control follows: it filters ImageLoaded events and slideshow
        /// frames and is passed to the fullscreen window and to point sending.
        /// </summary>
        private readonly int _cameraIndex;
        private readonly FrameMarker _cameraFrameMarker;
        /// <summary>
        /// Scale step added or removed per zoom call, e.g. 1.0 becomes 1.1 on zoom in.
        /// </summary>
        private const double ZoomFactor = 0.1;
        /// <summary>
        /// Last mouse position relative to RecordedImageOuterBorder during a pan drag; BeginMove
        /// sets it and OnMouseMove updates it after each move.
        /// </summary>
        private System.Windows.Point _origin;
        /// <summary>
        /// When true, the photofinish line, matching record markers and frame timestamp stay
        /// collapsed.
        /// </summary>
        private bool _noChrome;

        /// <summary>
        /// Requires Application.Current to be the App with a CameraManager and Settings.
        /// InitializeComponent must run before PhotofinishLine is touched below.
        /// </summary>
        public SelectedFrameControl(int cameraIndex, FrameMarker cameraFrameMarker = null, bool noChrome = false)
        {
            _application = Application.Current as App;

            _noChrome = noChrome;
            this.InitializeComponent();

            _cameraIndex = cameraIndex;
            _cameraFrameMarker = cameraFrameMarker;

            // This subscription is kept at one by OnLoaded, which removes the handler before
            // adding it. A control that never enters the visual tree never gets Unloaded, so its
            // handler must be removed by hand, as the print path does.
            _application.CameraManager.ImageCache.ImageLoaded += this.ImageLoaded;
            this.DataContextChanged += this.OnDataContextChanged;

            // If the configured line color string cannot be parsed, the exception is swallowed and
            // WhiteSmoke stays in use.
            var photofinishColor = new SolidColorBrush(Colors.WhiteSmoke);
            try 
            {
                photofinishColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_application.Settings.PhotofinishLineColor));
            }
            catch (Exception) 
            { 
            }
            PhotofinishLine.Fill = photofinishColor;
        }
        private void ImageLoaded(object sender, ImageLoadedEventArgs e) 
        {
            // The cache may raise the event off the UI thread, so the update is marshalled with a
            // synchronous Invoke; the camera check is needed because every control listens to the
            // same cache.
            this.Dispatcher.Invoke(() =>
            {
                if (e.CameraIndex == _cameraIndex)
                {
                    this.RecordedImage.Source = e.Image;
                }
            });
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a FrameMarker DataContext is processed as a new frame; for any other value the
            // old frame is still released and the photofinish line still recalculated.
            var newFrame = e.NewValue as FrameMarker;
            if (newFrame != null)
            {
                var matchingRecordMarkers = newFrame.MatchingRecordMarker;
                // The target time is set only when there is exactly one matching record marker and
                // the setting allows it; zero or several matches leave it unchanged.
                if (matchingRecordMarkers.Count() == 1 && _application.Settings.AutomaticallySetTargetTimeToSingleMatchingRecordMarker) 
                {
                    _application.CameraManager.Competition.TargetTime = matchingRecordMarkers.SingleOrDefault()?.Timestamp;
                }

                newFrame.UpdateTargetAndStartTime(); 

                // With loader-thread mode off the image loads synchronously here; otherwise it may
                // still be null and arrives later through ImageLoaded.
                if (!_application.Settings.UseSeperareThreadForLoadingImages) 
                {
                    newFrame.LoadImage();
                }

                // If the image is not loaded yet, the previous frame's picture remains visible
                // until ImageLoaded replaces it.
                if (newFrame.Image != null) 
                {
                    RecordedImage.Source = newFrame.Image;
                }
                
                if (_application.Settings.ShowSlideshow)
                {
                    LoadSlideshow(newFrame);
                }
                SlideshowGrid.Visibility = _application.Settings.ShowSlideshow ? Visibility.Visible : Visibility.Collapsed;
            }

            // The old frame's image reference is dropped so it can be freed; code that needs it
            // again checks Image for null and calls LoadImage.
            var oldFrame = e.OldValue as FrameMarker;
            if (oldFrame != null) 
            {
                oldFrame.Image = null;
            }

            UpdatePhotofinishLine();
        }

        private void UpdatePhotofinishLine() 
        {
#pragma warning disable CS0618 // EnableOptiC3Photofinish is only for backwards-compatibility
            PhotofinishLine.Visibility = !_noChrome && _application.Settings.EnableOptiC3Photofinish ? Visibility.Visible : Visibility.Collapsed;
#pragma warning restore CS0618 // Type or member is obsolete

            // Ratio of the rendered image width to the control width, used to scale the configured
            // offset and width: image 800 wide in a 1000-wide control gives 0.8, so an offset of
            // 50 becomes a margin of 40. Before layout both widths are 0, the division gives NaN,
            // and the ratio falls back to 1.
            double imageRatio = RecordedImage.ActualWidth / this.ActualWidth;
            if (imageRatio == 0 || Double.IsNaN(imageRatio) || Double.IsNegativeInfinity(imageRatio) || Double.IsPositiveInfinity(imageRatio)) 
            {
                imageRatio = 1;
            }

            PhotofinishLine.Margin = new Thickness(_application.Settings.PhotofinishOffsetXFromCenter * imageRatio, 0, 0, 0);

            // A non-finite width, e.g. from a non-finite setting, is replaced by 1.
            var lineWidth = _application.Settings.PhotofinishLineWidth * imageRatio;
            if (Double.IsNaN(lineWidth) || Double.IsNegativeInfinity(lineWidth) || Double.IsPositiveInfinity(lineWidth)) 
            {
                lineWidth = 1;
            }

            PhotofinishLine.Width = lineWidth;
        }

        /// <summary>
        /// Loaded can fire again after Unloaded, so the handler is removed before it is added to
        /// keep a single subscription. Overlay visibility is read from the settings here, so
        /// setting changes apply on the next load.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _application = Application.Current as App;
            _application.CameraManager.ImageCache.ImageLoaded -= this.ImageLoaded;
            _application.CameraManager.ImageCache.ImageLoaded += this.ImageLoaded;
            MatchingRecordMarkerItemsControl.Visibility = !_noChrome && _application.Settings.ShowMatchingRecordMarker ? Visibility.Visible : Visibility.Collapsed;
            FrameTimestampElement.Visibility = !_noChrome && _application.Settings.ShowFrameTimeOfDay ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Detaches from the shared cache so an unloaded control no longer handles image events.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _application.CameraManager.ImageCache.ImageLoaded -= this.ImageLoaded;
        }

        /// <summary>
        /// The two operating modes swap the meaning of the wheel: in Keyboard mode the wheel zooms
        /// and LeftCtrl+wheel steps frames; in Mouse mode it is the other way round. Other modes do
        /// nothing.
        /// </summary>
        private void RecordedImageOuterBorder_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            switch (_application.CameraManager.Settings.OperatingMode) 
            {
                case OperatingModes.Keyboard:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl))
                    {
                        StepFramesByMouseWheel(e.Delta);
                    }
                    else 
                    {
                        Zoom(e.Delta);
                    }
                break;
                case OperatingModes.Mouse:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl))
                    {
                        Zoom(e.Delta);
                    }
                    else 
                    {
                        StepFramesByMouseWheel(e.Delta);
                    }
                break;
            }

        }

        /// <summary>
        /// The sign of Delta picks the direction, with zero counted as forward. The step count is
        /// |Delta / increment| using integer division, at least 1: Delta -240 with increment 120
        /// gives two previous frames, and Delta 60 gives 0, raised to 1. An increment of 0 or less
        /// always steps one frame.
        /// </summary>
        private void StepFramesByMouseWheel(int Delta) 
        {
            bool forward = Delta >= 0;
            int velocity = 1;

            if (_application.CameraManager.Settings.MouseWheelIncrement > 0) 
            {
                velocity = Math.Abs(Delta / _application.CameraManager.Settings.MouseWheelIncrement);
                if (velocity < 1) velocity = 1;
            }

            for (int i = 0; i < velocity; i++) 
            {
                if (forward) 
                {
                    _application.CameraManager.Competition.GoToNextFrame(true);
                }
                else 
                {
                    _application.CameraManager.Competition.GoToPreviousFrame(true);
                }
            }
        }

        /// <summary>
        /// Only the sign of direction matters. The bounds are checked before the step, so the scale
        /// can pass 10 or drop below 0.4 by up to one step.
        /// </summary>
        private void Zoom(double direction)
        {
            if (direction > 0)
            {
                //image zoom max value
                if (ScaleTransform.ScaleX >= 10d)
                {
                    return;
                }
            }

            if (direction < 0)
            {
                //image zoom min value
                if (ScaleTransform.ScaleX < 0.4)
                {
                    return;
                }
            }

            var zoomFactor = direction > 0 ? ZoomFactor : -ZoomFactor;

            ScaleTransform.ScaleX += zoomFactor;
            ScaleTransform.ScaleY += zoomFactor;
        }

        /// <summary>
        /// Pans only while the border holds mouse capture. The translation moves by position minus
        /// origin, e.g. a move from (10,10) to (15,12) shifts the image by (+5,+2). Resetting the
        /// origin afterwards keeps each move incremental.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (RecordedImageOuterBorder.IsMouseCaptured)
            {
                var position = e.GetPosition(this.RecordedImageOuterBorder);
                var diff = _origin - position;

                TranslateTransform.X -= diff.X;
                TranslateTransform.Y -= diff.Y;

                _origin = position;
            }
        }

        /// <summary>
        /// Panning starts on a plain left press in Keyboard mode and needs LeftAlt in Mouse mode. A
        /// middle press resets zoom and pan in any mode.
        /// </summary>
        private void OpenImageAreaMouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (_application.CameraManager.Settings.OperatingMode) 
            {
                case OperatingModes.Keyboard:
                    if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                    {
                        BeginMove(e);
                    }
                    break;
                case OperatingModes.Mouse:
                    if (Keyboard.IsKeyDown(Key.LeftAlt) && e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                    {
                        BeginMove(e);
                    }
                    break;
            }

            if (e.ChangedButton == MouseButton.Middle && e.ButtonState == MouseButtonState.Pressed)
            {
                ResetZoom();
            }
        }

        /// <summary>
        /// Capturing the mouse keeps move events arriving even outside the border until OnMouseUp
        /// releases it.
        /// </summary>
        private void BeginMove(MouseButtonEventArgs e) 
        {
            _origin = e.GetPosition(this.RecordedImageOuterBorder);
            this.RecordedImageOuterBorder.CaptureMouse();
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (e.ButtonState == MouseButtonState.Released)
                {
                    RecordedImageOuterBorder.ReleaseMouseCapture();
                }
            }
        }

        /// <summary>
        /// The menu item's DataContext is the marker to edit. The frame is refreshed after the
        /// modal dialog closes, whatever its result.
        /// </summary>
        private void EditSelectedEvaluationMarkerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var editEvaluationMarkerWindow = new EditEvaluationMarkerWindow(((MenuItem)sender).DataContext as EvaluationMarker);
            editEvaluationMarkerWindow.Owner = _application.MainWindow;
            editEvaluationMarkerWindow.ShowDialog();

            _application.CameraManager.UpdateCurrentFrame();
        }

        /// <summary>
        /// The removal is saved at once and the frame is refreshed so the marker disappears from
        /// the view.
        /// </summary>
        private void DeleteSelectedEvaluationMarkerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var selectedEvaluationMarker = ((MenuItem)sender).DataContext as EvaluationMarker;
            _application.CameraManager.Competition.EvaluationMarker.Remove(selectedEvaluationMarker);
            _application.CameraManager.Competition.Save();

            _application.CameraManager.UpdateCurrentFrame();
        }

        internal void ZoomOut()
        {
            Zoom(-1);
        }

        internal void ZoomIn()
        {
            Zoom(1);
        }

        /// <summary>
        /// Undoes both wheel or keyboard zoom and any panning.
        /// </summary>
        internal void ResetZoom()
        {
            this.ScaleTransform.ScaleX = 1;
            this.ScaleTransform.ScaleY = 1;

            this.TranslateTransform.X = 0;
            this.TranslateTransform.Y = 0;
        }

        /// <summary>
        /// Offers three save paths. If logo or marker export is enabled, the frame is re-rendered
        /// by SelectedFrameExportWindow. Otherwise the stored bytes are written when the
        /// competition keeps images in a database, or else the source file is copied. The suggested
        /// name is the frame's filename without its extension.
        /// </summary>
        private void SaveFrameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var _app = (Application.Current as App);

            FrameMarker frame = this.DataContext as FrameMarker;

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(frame.Filename);
            saveFileDialog.Filter = "JPEG File (*.jpeg)|*.jpeg";
            if (saveFileDialog.ShowDialog() != true) 
            {
                return;
            }

            if (_app.Settings.ExportFramesWithLogo || _app.Settings.ExportFramesWithMarkers)
            {
                SelectedFrameExportWindow window = new SelectedFrameExportWindow();
                window.DataContext = frame;
                window.ExportToJpeg(saveFileDialog.FileName);
            }
            else if (Competition.CurrentCompetition.UsesDatabaseForImages)
            {
                var databaseFrame = Competition.CurrentCompetition.GetDatabaseFrame(frame);
                // When the database has no entry for the frame, nothing is written and no message
                // is shown.
                if (databaseFrame != null)
                {
                    File.WriteAllBytes(saveFileDialog.FileName, databaseFrame.Bytes);
                }
            }
            else 
            {
                // The third argument overwrites an existing file of the chosen name.
                File.Copy(frame.Filename, saveFileDialog.FileName, true);
            }
        }

        /// <summary>
        /// Saves the on-screen LayoutRoot as rendered, including the current zoom and pan. Overlays
        /// are hidden for the snapshot when markers are not exported and set visible again
        /// afterwards.
        /// </summary>
        private void SaveViewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            FrameMarker frame = this.DataContext as FrameMarker;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(frame.Filename);
            saveFileDialog.Filter = "JPEG File (*.jpeg)|*.jpeg";
            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }

            if (!_application.Settings.ExportFramesWithMarkers)
            {
                FrameTimestampElement.Visibility = Visibility.Collapsed;
                MatchingRecordMarkerItemsControl.Visibility = Visibility.Collapsed;
                EvaluationMarkerItemsControl.Visibility = Visibility.Collapsed;
            }

            if (_application.Settings.ExportFramesWithLogo)
            {
                // SetupLogo calls UpdateLayout, so the logo is measured and arranged before the
                // bitmap is rendered.
                SetupLogo(LogoBorder, LogoImage, this);
            }

            // The bitmap matches LayoutRoot's actual size truncated to whole pixels, at 96 DPI, so
            // one device-independent unit becomes one pixel.
            RenderTargetBitmap targetBitmap = new RenderTargetBitmap((int)LayoutRoot.ActualWidth, (int)LayoutRoot.ActualHeight, 96, 96, PixelFormats.Default);
            targetBitmap.Render(LayoutRoot);

            JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
            // 100 is the highest JPEG quality the encoder accepts.
            jpegEncoder.QualityLevel = 100;
            jpegEncoder.Frames.Add(BitmapFrame.Create(targetBitmap));
            using (Stream fileStream = File.Create(saveFileDialog.FileName))
            {
                jpegEncoder.Save(fileStream);
            }

            LogoBorder.Visibility = Visibility.Collapsed;
            FrameTimestampElement.Visibility = Visibility.Visible;
            MatchingRecordMarkerItemsControl.Visibility = Visibility.Visible;
            EvaluationMarkerItemsControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shared by this control and export code. The Professional_Dongle version shows the
        /// configured logo file with its bar color, or a bundled placeholder on white if the file
        /// is missing or unset, at the configured height. Every other version shows the bundled
        /// start logo on a transparent 20-unit bar. The element is laid out at the end so it
        /// renders right away.
        /// </summary>
        internal static void SetupLogo(Border logoBorder, Image image, FrameworkElement currentWindowContext)
        {
            if ((Application.Current as App).CameraManager.ApplicationVersion.CurrentApplicationVersion == ApplicationVersion.ApplicationVersions.Professional_Dongle)
            {
                var logoFileName = (Application.Current as App).Settings.ExportLogoFilename;
                if (!string.IsNullOrEmpty(logoFileName) && File.Exists(logoFileName)) 
                {
                    image.Source = new BitmapImage(new Uri(logoFileName));
                    logoBorder.Background = new SolidColorBrush((Application.Current as App).Settings.ExportLogoBackgroundBarColor);
                } 
                else 
                {
                    image.Source = new BitmapImage(new Uri("/IDCam;component/Icons/logo_user_selectable.png", UriKind.Relative));
                    logoBorder.Background = new SolidColorBrush(Colors.White);
                }

                logoBorder.Height = (Application.Current as App).Settings.ExportLogoHeight;
            }
            else
            {
                image.Source = new BitmapImage(new Uri("/IDCam;component/Icons/logo_start.png", UriKind.Relative));
                logoBorder.Background = new SolidColorBrush(Colors.Transparent);
                logoBorder.Height = 20;
            }
            logoBorder.Visibility = Visibility.Visible;
            currentWindowContext.UpdateLayout();
        }

        private void PrintWithMarkerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            //using this.InvalidateVisual() might delay the print snapshot, therefore we use an own instance instead

            FrameMarker frame = this.DataContext as FrameMarker;

            PrintDialog printDialog = new PrintDialog();
            // Printing uses one landscape page sized to the printer's printable area.
            printDialog.PrintTicket.PageOrientation = PageOrientation.Landscape;
            if (printDialog.ShowDialog() == true)
            {
                // Setting the DataContext runs OnDataContextChanged on the copy, which loads the
                // image and may set the target time. The copy's constructor also subscribes to
                // ImageLoaded; it is never loaded into a window, so that handler is removed by
                // hand after printing.
                var selectedFrameControl = new SelectedFrameControl(_cameraIndex);
                selectedFrameControl.DataContext = frame;

                SetupLogo(selectedFrameControl.LogoBorder, selectedFrameControl.LogoImage, selectedFrameControl);

                FixedDocument document = new FixedDocument();
                document.DocumentPaginator.PageSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);

                FixedPage page = new FixedPage();

                page.PrintTicket = printDialog.PrintTicket;
                page.Width = document.DocumentPaginator.PageSize.Width;
                page.Height = document.DocumentPaginator.PageSize.Height;

                PageContent pageContent = new PageContent();
                pageContent.Width = document.DocumentPaginator.PageSize.Width;
                pageContent.Height = document.DocumentPaginator.PageSize.Height;
                pageContent.Child = page;

                document.Pages.Add(pageContent);

                page.Children.Add(selectedFrameControl);
                selectedFrameControl.Width = document.DocumentPaginator.PageSize.Width;
                selectedFrameControl.Height = document.DocumentPaginator.PageSize.Height;

                // The print copy gets a 40-unit margin around the image and no visual effect.
                selectedFrameControl.RecordedImage.Margin = new Thickness(40);
                selectedFrameControl.RecordedImage.Effect = null;

                // The page is not hosted in a window, so measure, arrange and layout must be
                // forced by hand; without this the control has no size and prints empty.
                page.Measure(document.DocumentPaginator.PageSize);
                page.Arrange(new Rect(new System.Windows.Point(), document.DocumentPaginator.PageSize));
                page.UpdateLayout();

                printDialog.PrintDocument(document.DocumentPaginator, "Print Selected Frame");
                _application.CameraManager.ImageCache.ImageLoaded -= selectedFrameControl.ImageLoaded;
            }
        }

        private void FullscreenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The fullscreen window opens modeless and follows the same camera.
            var window = new FullscreenWindow(_cameraIndex);
            window.Show();
        }

        /// <summary>
        /// Sets an absolute scale of 2 to 5 for the matching key meaning; any other meaning resets
        /// the scale to 1. The pan offset is not changed.
        /// </summary>
        internal void Zoom(IDCam.Library.KeyboardMeanings zoomLevelMeaning)
        {
            var zoomFactor = 1;
            switch (zoomLevelMeaning) 
            {
                case KeyboardMeanings.Zoom2:
                    zoomFactor = 2;
                    break;
                case KeyboardMeanings.Zoom3:
                    zoomFactor = 3;
                    break;
                case KeyboardMeanings.Zoom4:
                    zoomFactor = 4;
                    break;
                case KeyboardMeanings.Zoom5:
                    zoomFactor = 5;
                    break;
            }

            this.ScaleTransform.ScaleX = zoomFactor;
            this.ScaleTransform.ScaleY = zoomFactor;
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext must be a RecordMarker; its timestamp seeds a new
            // evaluation marker dialog. Cancelling adds nothing.
            var window = new EditEvaluationMarkerWindow(((sender as FrameworkElement).DataContext as RecordMarker).Timestamp);
            window.Owner = _application.MainWindow;
            if (window.ShowDialog() != true)
                return;


            // On OK the dialog's DataContext is taken as the marker to add, and it is saved.
            var myScoreRecordMarker = window.DataContext as EvaluationMarker;
            _application.CameraManager.Competition.AddEvaluationMarker(myScoreRecordMarker);
            _application.CameraManager.Competition.Save();

            _application.CameraManager.UpdateCurrentFrame();
        }

        private void ImageLeftMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A point is sent only for the configured mouse button while LeftShift is held.
            if (e.ChangedButton == _application.CameraManager.Settings.SendClickedPointButton && Keyboard.IsKeyDown(Key.LeftShift))
            {
                SelectPointOnImage(sender, e);
            }
        }

        /// <summary>
        /// Maps the click from rendered image coordinates to the source's own size: a source 1920
        /// wide shown 960 wide turns x = 100 into x = 200. The point is sent with a null first
        /// argument for this control's camera.
        /// </summary>
        private void SelectPointOnImage(object sender, MouseButtonEventArgs e) 
        {
            var position = e.GetPosition(sender as FrameworkElement);
            var bitmapSource = this.RecordedImage.Source;

            var point = new System.Windows.Point(bitmapSource.Width / RecordedImage.ActualWidth * position.X, bitmapSource.Height / RecordedImage.ActualHeight * position.Y);
                
            (Application.Current as App).SendFrameWithEvaluationMarker(null, _cameraIndex, point); 
        }

        /// <summary>
        /// Shifts the same translation that mouse panning uses, by whole-number offsets.
        /// </summary>
        internal void OffsetScreen(System.Drawing.Point diff) 
        {
            TranslateTransform.X += diff.X;
            TranslateTransform.Y += diff.Y;
        }

        /// <summary>
        /// The menu item's DataContext is the Marker whose time becomes the target; the Alt handler
        /// clears the target time by passing null.
        /// </summary>
        private void SetAsTargettimeMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var timestampAndName = (sender as MenuItem).DataContext as Marker;
            _application.CameraManager.Competition.SetTargetTimeMarker(timestampAndName);
        }

        private void SetAsTargettimeMenuItem_OnClickAlt(object sender, RoutedEventArgs e)
        {
            _application.CameraManager.Competition.SetTargetTime(null);
        }

        private void ImageFrame_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on a slideshow thumbnail makes its frame the competition's selected frame; a
            // non-frame DataContext is ignored.
            var frame = (sender as FrameworkElement).DataContext as FrameMarker;
            if (frame == null) 
            {
                return;
            }

            _application.CameraManager.Competition.SelectedFrameMarker = frame;
        }

        /// <summary>
        /// preloads all frame images within the specified time_offset to current loaded image
        /// </summary>
        /// <param name="currentFrame">current frame to be displayed</param>
        private void LoadSlideshow(FrameMarker currentFrame) 
        {
            // The window covers 2 seconds before and after the current frame in 0.1-second steps;
            // frame_count is the number of steps that fit in that window.
            Time time_offset = Time.FromSeconds(2);
            Time time_interval = Time.FromSeconds(0.1f);
            int frame_count = time_offset.Value / time_interval.Value;
            var allFrames = _application.CameraManager.Competition.Frames;

            var FramesBefore = new List<FrameMarker>();
            var FramesAfter = new List<FrameMarker>();

            for (var offset = 1; offset <= frame_count; offset++)
            {
                // For each step k this takes the last listed frame of this camera at least k steps
                // before the current one but inside the window. A gap can make several steps pick
                // the same frame: if the only earlier frame is 0.5 s back, every step up to 0.5 s
                // adds it, so the list can hold repeats. Inserting at index 0 reverses the order
                // in which steps are found.
                var UpperFrame = allFrames.LastOrDefault(e => e.CameraIndex == _cameraIndex
                        && e != currentFrame
                        && e.Timestamp.Value <= currentFrame.Timestamp.Value - time_interval.Value * offset
                        && e.Timestamp.Value >= currentFrame.Timestamp.Value - time_offset.Value);
                if (UpperFrame != null)
                    FramesBefore.Insert(0, UpperFrame);
            }

            SlideshowLeftControl.ItemsSource = FramesBefore;
            for (var offset = 1; offset <= frame_count; offset++)
            {
                // Mirrors the backward search: for each step the first listed frame at least k
                // steps later but inside the window is appended.
                var LowerFrame = allFrames.FirstOrDefault(e => e.CameraIndex == _cameraIndex
                        && e != currentFrame
                        && e.Timestamp.Value >= currentFrame.Timestamp.Value + time_interval.Value * offset
                        && e.Timestamp.Value <= currentFrame.Timestamp.Value + time_offset.Value);
                if (LowerFrame != null)
                    FramesAfter.Add(LowerFrame);
            }

            SlideshowRightControl.ItemsSource = FramesAfter;

            //preloading images
            Task.Run(() =>
            {
                foreach (var frame in FramesBefore.Concat(FramesAfter))
                {
                    if (frame.Image == null) 
                    {
                        Thread.Sleep(100);
                        frame.LoadImage();
                    }
                }
            });
        }

        /// <summary>
        /// The photofinish line depends on ActualWidth, so it is recalculated on each resize.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePhotofinishLine();
        }
    }
}
