/*
 * Shows live frames from the camera capture object found in the DataContext when the control
 * loads, with overlays for the connecting and disconnected states, the framerate, a frame
 * timestamp and, for Axis cameras, a serial number. Control_Loaded subscribes to the camera's
 * events, replays its last connection state and picks which context menu items fit its concrete
 * type. Control_Unloaded detaches the frame handler and clears the field. Frame events update the
 * image and hide both overlays, while connection events show one overlay with error text. Menu
 * handlers dispatch on the camera's runtime type to open property pages, browser pages, a ping
 * process or settings dialogs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using PelraVik.Contracts;
using PelraVik.Contracts.Storage;
using PelraVik.OptiC3;
using evdaro.Assorted;
using evdaro.CameraCapture.Localization;
using evdaro.Competition;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Interaction logic for CameraLiveControl.xaml
    /// </summary>
    public partial class CameraLiveControl : UserControl
    {
        /// <summary>
        /// Set in Control_Loaded from the DataContext and set back to null in Control_Unloaded; the
        /// handlers that check it for null do nothing before loading.
        /// </summary>
        private CameraCapture camera;

        public CameraLiveControl()
        {
            InitializeComponent();
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null for any other DataContext type, and the early return then
            // leaves the control without subscriptions and with its menu visibilities as declared
            // in XAML.
            camera = this.DataContext as CameraCapture;

            if (camera == null)
                return;

            camera.ConnectionStateChanged += this.Camera_ConnectionStateChanged;
            camera.FrameCaptured += this.Camera_FrameCaptured;
            if (camera is AxisMjpegCameraCapture)
                ((AxisMjpegCameraCapture)camera).SerialNumberQueried += this.Camera_SerialNumberQueried;

            // Replays the most recent connection state, so a control loaded after the camera
            // already connected or failed still shows the matching overlay; a null sender is
            // passed because the handler reads only the event args.
            if (camera.LastConnectionStateChanged != null)
                Camera_ConnectionStateChanged(null, camera.LastConnectionStateChanged);


            this.PinPropertiesMenuItem.Visibility =
                camera is DirectShowCameraCapture ? Visibility.Visible : Visibility.Collapsed;


            this.QuerySerialNumberMenuItem.Visibility =
                camera is AxisMjpegCameraCapture ? Visibility.Visible : Visibility.Collapsed;
            // Hidden, not Collapsed, for every camera type, so this item is never shown.
            this.ControlCameraMenuItem.Visibility =
                Visibility.Hidden;
            this.PingMenuItem.Visibility =
                camera is AxisMjpegCameraCapture ? Visibility.Visible : Visibility.Collapsed;
            this.AxisCameraSettingsMenuItem.Visibility =
                camera is AxisMjpegCameraCapture ? Visibility.Visible : Visibility.Collapsed;
            this.AxisFocusMenuItem.Visibility =
                camera is AxisMjpegCameraCapture ? Visibility.Visible : Visibility.Collapsed;
            UpdatePhotofinishLine();
        }

        public void UpdatePhotofinishLine()
        {
            // Visible only for an OptiC3 camera whose settings enable the line. It is public so it
            // can be called again after those settings change.
            this.PhotofinishLine.Visibility = camera is DaldemexOptiC3Camera &&
                                              (camera as DaldemexOptiC3Camera).Settings.ShowPhotofinishLine
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void Camera_SerialNumberQueried(object sender, EventArgs e)
        {
            AxisMjpegCameraCapture axisCamera = sender as AxisMjpegCameraCapture;

            // Each of the four serial number states maps to a text; any other value throws
            // NotSupportedException. The sender must be the Axis camera, since this handler is
            // subscribed only for Axis cameras in Control_Loaded.
            switch (axisCamera.SerialNumberState)
            {
                case AxisMjpegCameraCapture.SerialNumberStates.Unknown:
                    this.SerialNumberTextBlock.Text = "";
                    break;

                case AxisMjpegCameraCapture.SerialNumberStates.StartedQuery:
                    this.SerialNumberTextBlock.Text = Strings.QueryingSerialNumber;
                    break;

                case AxisMjpegCameraCapture.SerialNumberStates.QueryFailed:
                    // Even on failure, the current SerialNumber value is formatted into the
                    // message.
                    this.SerialNumberTextBlock.Text =
                        Strings.QuerySerialNumberFailed.Format(axisCamera.SerialNumber);
                    break;

                case AxisMjpegCameraCapture.SerialNumberStates.QuerySuceeded:
                    this.SerialNumberTextBlock.Text =
                        Strings.SerialNumber.Format(axisCamera.SerialNumber);
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        private void Camera_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // The Initial state leaves the overlays and texts as they are.
            if (e.ConnectionState == ConnectionStateChangedEventArgs.ConnectionStates.Initial)
                return;

            // The text is the exception message, or empty when there is none. The byte-parsing
            // flag replaces it with the localized JPEG text even when an exception is present.
            string exceptionString = e.Exception != null ? e.Exception.Message.ToString() : "";
            if (e.ExceptionOnParsingBytes)
                exceptionString = Strings.JpegException;

            // Disconnected shows only this grid and Connecting shows only the other, while any
            // other non-initial state collapses both. Both overlays receive the same text.
            this.DisconnectedGrid.Visibility = e.ConnectionState ==
                                               ConnectionStateChangedEventArgs.ConnectionStates.Disconnected
                ? Visibility.Visible
                : Visibility.Collapsed;
            this.DisconnectedTextBlock.Text = exceptionString;

            this.ConnectingGrid.Visibility = e.ConnectionState ==
                                             ConnectionStateChangedEventArgs.ConnectionStates.Connecting
                ? Visibility.Visible
                : Visibility.Collapsed;
            this.ConnectingTextBox.Text = exceptionString;
        }

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            if (camera != null)
            {
                // Detaching the frame handler stops captured frames from updating this control
                // after it leaves the visual tree.
                camera.FrameCaptured -= this.Camera_FrameCaptured;
                camera = null;
            }
        }

        private void Camera_FrameCaptured(object sender, FrameCapturedEventArgs e)
        {
            // With live view off, the last image stays but is dimmed to 0.2 opacity. With it on, a
            // frame without a bitmap leaves the previous image and opacity unchanged.
            if (LiveImageEnabled.IsChecked)
            {
                if (e.BitmapSource != null)
                {
                    this.LiveImage.Source = e.BitmapSource;
                    this.LiveImage.Opacity = 1;
                }
            }
            else
                this.LiveImage.Opacity = 0.2;

            FramerateTextblock.Text = e.Framerate + " fps";

            // The timestamp is shown only when it is present and positive, formatted to hundredths
            // with trimming and followed by " tick: " and the sequence number; otherwise the text
            // is cleared.
            TimestampTextblock.Text = e.Timestamp != null && e.Timestamp.Value > 0
                ? e.Timestamp.ToString(Precision.p1_100, true, RoundingMode.Trim) + " tick: " + e.SequenceNr
                : "";

            // Any arriving frame hides both status overlays, whatever connection state was shown
            // before.
            this.ConnectingGrid.Visibility = Visibility.Hidden;
            this.DisconnectedGrid.Visibility = Visibility.Hidden;
        }

        private void CopyImageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (camera?.LastCapturedFrame?.BitmapSource == null)
                return;
            // The last frame goes to the clipboard through a ScaleTransform of (1, -1) when FlipY
            // is set, flipping it vertically; otherwise the scale (1, 1) leaves it unchanged.
            Clipboard.SetImage(new System.Windows.Media.Imaging.TransformedBitmap(camera.LastCapturedFrame.BitmapSource,
                new ScaleTransform(1, camera.BaseSettings.FlipY ? -1 : 1)));
        }

        private void LayoutGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A left click anywhere on the layout grid opens the context menu anchored to that
            // grid.
            LiveImageContextMenu.PlacementTarget = this.LayoutGrid;
            LiveImageContextMenu.IsOpen = true;
        }

        private void PropertiesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The type checks run in order and the first match wins. NDI and H264 cameras do
            // nothing here, and any other type throws NotImplementedException.
            if (camera is DirectShowCameraCapture)
            {
                ((DirectShowCameraCapture)camera).RequestShowPropertyPage();
            }
            else if (camera is MjpegCameraCapture)
            {
                System.Diagnostics.Process.Start(((MjpegCameraCapture)camera).Settings.SettingsUrl);
            }
            else if (camera is AxisMjpegCameraCapture)
            {
                // Errors from starting the settings URL are swallowed in this branch only; the
                // Mjpeg and static JPEG branches let them propagate.
                try
                {
                    System.Diagnostics.Process.Start(((AxisMjpegCameraCapture)camera).Settings.SettingsUrl);
                }
                catch (Exception)
                {
                }
            }
            else if (camera is StaticJpegCameraCapture)
            {
                System.Diagnostics.Process.Start("http://" + ((StaticJpegCameraCapture)camera).Settings.Host);
            }
            else if (camera is DaldemexOptiC3Camera)
            {
                // Opens a modal settings window for the camera's opti instance, owned by the main
                // window, and raises SettingsChanged only after it closes.
                new PelraVik.OptiC3.SettingsWindow((camera as DaldemexOptiC3Camera).opti,
                        PelraVik.OptiC3.SoftwareTypes.IDCam)
                    { Owner = Application.Current.MainWindow }
                    .ShowDialog();
                RaiseSettingsChanged();
            }
            else if (camera is NdiStreamCapture)
            {
            }
            else if (camera is H264CameraCapture)
            {
            }
            else
                throw new NotImplementedException();
        }

        public event EventHandler<EventArgs> SettingsChanged;

        private void RaiseSettingsChanged()
        {
            // The handlers receive null rather than EventArgs.Empty, so they must not read the
            // args.
            SettingsChanged?.Invoke(this, null);
        }

        private void PinPropertiesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Control_Loaded shows this item only for DirectShow cameras; any other type throws.
            if (camera is DirectShowCameraCapture)
            {
                ((DirectShowCameraCapture)camera).RequestShowPinPropertyPage();
            }
            else
                throw new NotImplementedException();
        }

        private void LiveImageEnabled_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Ties the checkbox to whether the camera generates bitmap sources. Changes made
            // before loading, while camera is null, are ignored.
            if (camera != null)
                camera.BaseSettings.GenerateBitmapSource = LiveImageEnabled.IsChecked;
        }

        private void QuerySerialNumberMenuItem_Click(object sender, RoutedEventArgs e)
        {
            QuerySerialNumber();
        }

        private void SerialNumberTextBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            QuerySerialNumber();
        }

        private void QuerySerialNumber()
        {
            AxisMjpegCameraCapture axisCamera = camera as AxisMjpegCameraCapture;

            if (axisCamera == null)
                return;

            // Set to querying
            axisCamera.SerialNumberState = AxisMjpegCameraCapture.SerialNumberStates.StartedQuery;
            // Setting StartedQuery and raising the event at once makes the text block show the
            // querying message before the device search begins.
            axisCamera.OnSerialNumberQueried();

            // Start querying
            AxisDeviceManager.Instance.BeginSearch();
        }

        private void ControlCameraMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens a modeless settings window; the as-cast passes null for cameras that are not
            // Axis cameras.
            var dialog = new AxisMjpegCameraSettingsWindow(camera as AxisMjpegCameraCapture);
            dialog.Show();
        }

        private void ReconnectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Reconnecting is done as a full stop followed by a start of the same capture object.
            camera.Stop();
            camera.Start();
        }

        private void PingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Runs the system ping command with the Axis camera's host as its argument.
            System.Diagnostics.Process.Start("ping", (camera as AxisMjpegCameraCapture).Settings.Host);
        }

        private void AxisFocusMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Appends a fragment to the settings URL so the browser opens the zoom control
                // section; launch errors are swallowed.
                System.Diagnostics.Process.Start((camera as AxisMjpegCameraCapture).Settings.SettingsUrl +
                                                 "#media+zoom+control");
            }
            catch (Exception)
            {
            }
        }

        private void AxisCameraSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same as the focus item, but with the "#Camera" fragment.
                System.Diagnostics.Process.Start((camera as AxisMjpegCameraCapture).Settings.SettingsUrl +
                                                 "#Camera");
            }
            catch (Exception)
            {
            }
        }
    }
}
