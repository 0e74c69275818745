/*
 * Renders a copy of the selected-frame view into a JPEG file. On load, the settings decide whether
 * the logo is set up and whether the timestamp and marker overlays are collapsed. ExportToJpeg
 * shows the window so it lays out, renders LayoutRoot at its laid-out size, writes the file and
 * closes the window.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace IDCam
{
  /// <summary>
  /// Interaction logic for SelectedFrameExportWindow.xaml
  /// </summary>
  public partial class SelectedFrameExportWindow : Window
  {
    public SelectedFrameExportWindow()
    {
      InitializeComponent();
    }

    void Window_Loaded(object sender, RoutedEventArgs e)
    {
      var app = Application.Current as App;
      if (app.Settings.ExportFramesWithLogo)
      {
        SelectedFrameControl.SetupLogo(LogoBorder, LogoImage, this);
      }
      if (!app.Settings.ExportFramesWithMarkers)
      {
        FrameTimestampElement.Visibility = Visibility.Collapsed;
        MatchingRecordMarkerItemsControl.Visibility = Visibility.Collapsed;
        EvaluationMarkerItemsControl.Visibility = Visibility.Collapsed;
      }
    }

    internal void ExportToJpeg(string filename)
    {
      // The window must be shown first, because before layout ActualWidth and ActualHeight are
      // zero and the bitmap would be empty.
      Show();
      // At 96 DPI, pixels equal device-independent units, so an 800×600 layout yields an 800×600
      // image.
      var bitmap = new RenderTargetBitmap((int)LayoutRoot.ActualWidth, (int)LayoutRoot.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Default);
      bitmap.Render(LayoutRoot);
      var encoder = new JpegBitmapEncoder()
      {
        QualityLevel = 100
      };
      encoder.Frames.Add(BitmapFrame.Create(bitmap));
      // File.Create overwrites an existing file of the same name.
      using (var fs = File.Create(filename))
      {
        encoder.Save(fs);
      }
      Close();
    }
  }
}
