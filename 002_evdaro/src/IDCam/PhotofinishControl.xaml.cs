/*
 * Interactive view around a photofinish renderer. The mouse wheel and the zoom buttons zoom, a
 * left-button drag pans, and the right button places the photofinish cursor. Arrow keys step and
 * Enter commits. A left press also moves the competition to the frame at the clicked time. The
 * status line is rebuilt each time the renderer reports a finished render. Drag state lives in
 * dragStart between press, move and release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace IDCam
{
    /// <summary>
    /// Interaction logic for PhotofinishControl.xaml
    /// </summary>
    public partial class PhotofinishControl : UserControl
    {
        private App application;
        /// <summary>
        /// Null when no drag is active. Otherwise it holds the last pointer position in renderer
        /// coordinates and is replaced on each move, so panning is applied as increments.
        /// </summary>
        private Point? dragStart;
        private DateTime dragLastMoved = DateTime.MinValue;

        public PhotofinishControl()
        {
            this.application = System.Windows.Application.Current as App;
            
            this.InitializeComponent();
        }

        private void PhotofinishControl_Initialized(object sender, EventArgs e)
        {
            // Subscribed once at initialization, so every completed render refreshes the info
            // line.
            this.Renderer.RenderingCompleted += Renderer_Updated;
        }

        private void Renderer_Updated(object sender, EventArgs e)
        {
            // Values are truncated by the int casts: Zoom 1.257 shows as 125%, and an offset of
            // 12.9 shows as 12.
            this.InfoTextBlock.Text = string.Format("X = {0:0.00}ms : {1}% : {2}x{3} : X{4} Y{5} : {6}",
                this.Renderer.ActualMilliseconds,
                (int) (this.Renderer.Zoom * 100.0),
                (int) this.Renderer.ImagesWidth,
                (int) this.Renderer.ImagesHeight,
                (int) this.Renderer.OffsetX,
                (int) this.Renderer.OffsetY,
                this.Renderer.LiveMode);
        }

        private void DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // New bound data only takes effect after the renderer redraws.
            this.Renderer.InvalidateVisual();
        }
        
        #region Mouse 

        private void ParentGrid_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.Zoom(e.Delta);
            // Marking the preview event handled also stops the bubbling wheel event from reaching
            // parent scroll containers.
            e.Handled = true;
        }

        private void Zoom(int delta)
        {
            // Zoom-in stops once Zoom reaches 20.0, and zoom-out stops only once Zoom is below
            // 0.1. Each wheel event moves Zoom by a fixed 0.05, whatever its delta. From 0.12, one
            // step out gives 0.07, and the next is refused. A delta of zero falls through to the
            // negative step.
            if (delta > 0) { if (this.Renderer.Zoom >= 20.0) return; }
            if (delta < 0) { if (this.Renderer.Zoom < 0.1) return; }
            float factor = delta > 0 ? 0.05f : -0.05f;
            this.Renderer.Zoom += factor;
        }

        private void ParentGrid_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Focusing the renderer lets its PreviewKeyDown handler receive the arrow and Enter
            // keys.
            Keyboard.Focus(this.Renderer);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A left press jumps the competition to the frame at the clicked time and starts
                // the drag.
                evdaro.Competition.Time time = this.Renderer.TimeFromPhotofinishFramesPosition(e.GetPosition(this.Renderer));
                this.application.CameraManager.Competition.GoToNextFrame(time);
                this.StartDrag(e);
                e.Handled = true;
            }

            // The right button is handled by OnMouseMiddleDown, which places the photofinish
            // cursor with the flag true.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                this.OnMouseMiddleDown(e);
                e.Handled = true;
            }
        }

        private void ParentGrid_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any button release while the left button is up ends the drag, including the release
            // of the right button.
            if (e.LeftButton == MouseButtonState.Released)
            {
                this.OnMouseMiddleUp(e);
                e.Handled = true;
            }
        }

        private void ParentGrid_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                OnMouseMiddleMove(e);
            }
            

            if (e.RightButton == MouseButtonState.Pressed)
            {
                // Right-button dragging moves the cursor continuously, passing false where the
                // initial press passed true.
                this.Renderer.SetPhotofinishCursorPosition(e.GetPosition(this.Renderer), false);
            }
        }
        
        #endregion

        private void OnMouseMiddleDown(MouseEventArgs eventArgs)
        {
            Point point = eventArgs.GetPosition(this.Renderer);
            this.Renderer.SetPhotofinishCursorPosition(point, true);
        }

        private void StartDrag(MouseButtonEventArgs eventArgs)
        {
            this.Renderer.Cursor = Cursors.Hand;
            this.dragStart = new Point?(eventArgs.GetPosition(this.Renderer));
            // Capture keeps move and up events arriving when the pointer leaves the renderer, so a
            // drag can always be ended.
            this.Renderer.CaptureMouse();
        }
        
        private void OnMouseMiddleMove(MouseEventArgs eventArgs)
        {
            // Panning runs only once dragStart is set; StartDrag sets it on the left press.
            if (this.dragStart != null)
            {
                Point point = eventArgs.GetPosition(this.Renderer);
                // Previous minus current: moving the mouse 10 px right gives X = -10, so OffsetX
                // drops by 10, or by 30 with Left Shift held. Storing the current point next makes
                // each move apply only the change since the last event.
                Vector vector = (Vector) (this.dragStart - point);
                this.dragStart = new Point?(point);
                int num = Keyboard.IsKeyDown(Key.LeftShift) ? 3 : 1;
                // Both offsets are changed inside a single ProcessRenderingBatch call.
                this.Renderer.ProcessRenderingBatch(renderer =>
                {
                    renderer.OffsetX += num * vector.X;
                    renderer.OffsetY += num * vector.Y;
                });
            }
        }
        
        private void OnMouseMiddleUp(MouseButtonEventArgs eventArgs)
        {
            this.Renderer.Cursor = Cursors.Arrow;
            // An empty Point? is null, which stops OnMouseMiddleMove from panning.
            this.dragStart = new Point?();
            this.Renderer.ReleaseMouseCapture();
            eventArgs.Handled = true;
        }

        private void ParentGrid_OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
        }

        private void ParentGrid_OnPreviewTouchMove(object sender, TouchEventArgs e)
        {
        }

        private void ParentGrid_OnPreviewTouchUp(object sender, TouchEventArgs e)
        {
        }
        
        private void ZoomIn_OnClick(object sender, RoutedEventArgs e)
        {
            this.Renderer.ZoomIn();
        }
        private void ZoomOut_OnClick(object sender, RoutedEventArgs e)
        {
            this.Renderer.ZoomOut();
        }

        private void Renderer_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
            {
                // MoveRight takes the direction as a flag: true for the Right key, false for the
                // Left key.
                this.Renderer.MoveRight(true);
            }

            if (e.Key == Key.Left)
            {
                this.Renderer.MoveRight(false);
            }

            if (e.Key == Key.Enter)
            {
                // Commits the time currently shown, in milliseconds, to the competition.
                this.Renderer.UpdateCompetition(this.Renderer.ActualMilliseconds);
            }
        }
    }
}
