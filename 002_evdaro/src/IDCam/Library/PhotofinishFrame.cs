using System;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using evdaro.Competition;
using System.IO;
using OptiCx.Exchange.Serialisation.Input;

namespace IDCam.Library
{
  /// <summary>
  /// Holds the one-pixel photo-finish line cut from one stored frame, together with that frame's
  /// marker and timestamp.
  /// </summary>
  public class PhotofinishFrame
  {
    /// <summary>
    /// Liefert oder setzt den Linien-Marker, die zu diesem Foto gehört
    /// </summary>
    FrameMarker frameMarker;

    /// <summary>
    /// Liefert oder setzt das Bild
    /// </summary>
    BitmapSource image;

    /// <summary>
    /// Liefert die eigentliche Linie
    /// </summary>
    ImageSource line;

    /// <summary>
    /// Liefert oder setzt den Zeitstempel des Fotos
    /// </summary>
    Time timestamp;

    /// <summary>
    /// Liefert oder setzt die Bytes für die Linie
    /// </summary>
    byte[] lineBytes;

    /// <summary>
    /// Wettkampf, zu dem das Bild gehört
    /// </summary>
    Competition competition;

    /// <summary>
    /// Liefert oder setzt den Linien-Marker, die zu diesem Foto gehört
    /// </summary>
    public FrameMarker FrameMarker
    {
      get { return frameMarker; }
      set { frameMarker = value; }
    }

    /// <summary>
    /// Liefert oder setzt das Bild
    /// </summary>
    public BitmapSource Image
    {
      get { return image; }
      set { image = value; }
    }

    /// <summary>
    /// Liefert die eigentliche Linie
    /// </summary>
    public ImageSource Line
    {
      get { return line; }
      set { line = value; }
    }

    /// <summary>
    /// Liefert die Anzahl der Linien
    /// </summary>
    public int Lines
    {
      // Always one line per frame, because only a single pixel column is cut out.
      get { return 1; }
    }

    /// <summary>
    /// Liefert die Höhe 
    /// </summary>
    public int Height
    {
      // Fixed value that does not depend on the loaded image, whose cropped height is the source
      // height minus 2.
      get { return 1080; }
    }

    /// <summary>
    /// Liefert oder setzt den Zeitstempel des Fotos
    /// </summary>
    public Time Timestamp
    {
      get { return timestamp; }
      set { timestamp = value; }
    }

    /// <summary>
    /// Liefert oder setzt die Bytes für die Linie
    /// </summary>
    public byte[] LineBytes
    {
      get { return lineBytes; }
      set { lineBytes = value; }
    }

    /// <summary>
    /// Initialisiert eine neue Photofinish-Linie
    /// </summary>
    /// <param name="competition">Wettkampf, zu dem das Bild gehört</param>
    /// <param name="frameMarker">Frame, aus dem der Zeitstempel übernommen wird</param>
    public PhotofinishFrame(Competition competition, FrameMarker frameMarker)
    {
      this.competition = competition;
      FrameMarker = frameMarker;
      // The timestamp is taken from the marker when the frame is built, so frameMarker must not be
      // null.
      Timestamp = frameMarker.Timestamp;
    }

    /// <summary>
    /// Entlädt das Bild wieder
    /// </summary>
    public void UnloadImage()
    {
      // Releases all image data; the Load methods can fill it again later.
      LineBytes = null;
      Image = null;
      Line = null;
    }

    /// <summary>
    /// Lädt die eigentliche Linie vom Filesystem
    /// </summary>
    public void LoadImageFromFilesystem(int offsetXFromCenter)
    {
      System.Windows.Media.Imaging.BitmapImage b = new BitmapImage();
      FileStream stream = File.OpenRead(FrameMarker.Filename);
      b.BeginInit();
      // OnLoad decodes the whole file during EndInit, which is why the stream can be closed right
      // after.
      b.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
      b.StreamSource = stream;
      b.EndInit();
      // Cuts a one-pixel column at the horizontal centre plus the offset, leaving out the top and
      // bottom rows. Example: for 1920x1080 with offset 0 the column is x=960, rows 1 to 1078,
      // height 1078.
      Image = new CroppedBitmap(b, new System.Windows.Int32Rect(b.PixelWidth / 2 + offsetXFromCenter, 1, 1, b.PixelHeight - 2));
      stream.Close();
      stream.Dispose();

      // A frozen bitmap can be read from threads other than the one that created it.
      Image.Freeze();
    }

    /// <summary>
    /// Lädt die eigentliche Linie aus der Datenbank
    /// </summary>
    public void LoadImageFromDatabase(int offsetXFromCenter)
    {
      try
      {
        MemoryStream ms = new MemoryStream(
          competition.GetDatabaseFrame(FrameMarker.CameraIndex, FrameMarker.Filename).Bytes);
        ms.Seek(0, SeekOrigin.Begin);

        BitmapImage b = new BitmapImage();
        b.BeginInit();
        b.StreamSource = ms;
        b.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
        b.EndInit();
        // The source is frozen before cropping so the cropped image can be frozen as well.
        b.Freeze();
        Image = new CroppedBitmap(b, new System.Windows.Int32Rect(b.PixelWidth / 2 + offsetXFromCenter, 1, 1, b.PixelHeight - 2));
      }
      catch (Exception)
      {
        // Any failure (missing frame, bad bytes, offset outside the image) leaves Image null, and
        // callers must check for it.
        Image = null;
      }

      if (Image != null)
      {
        Image.Freeze();
      }
    }

    /// <summary>
    /// Liefert die Stringrepräsentation
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      return Timestamp.ToString();
    }
  }
}
