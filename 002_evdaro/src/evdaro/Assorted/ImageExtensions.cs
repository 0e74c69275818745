using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace evdaro.Assorted
{
	/// <summary>
	/// Turns GDI+ bitmaps and encoded image bytes into WPF BitmapImages.
	/// Image conversions. The results are frozen, so they can be built on a worker thread and shown on the UI thread.
	/// </summary>
	public static class ImageExtensions
	{
		/// <summary>
		/// The bitmap as a BitmapImage (PNG-encoded in between, so transparency survives); null gives null.
		/// </summary>
		public static ImageSource ToImageSource(this System.Drawing.Bitmap bitmap)
		{
			if (bitmap == null)
				return null;
			using (var stream = new MemoryStream())
			{
				bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				return Load(stream);
			}
		}

		/// <summary>
		/// Decodes encoded image bytes (JPEG, PNG, BMP ...) into a BitmapImage; null or empty bytes give null.
		/// Bytes that are no image throw NotSupportedException.
		/// </summary>
		public static BitmapImage ToBitmapImage(this byte[] bytes)
		{
			if (bytes == null || bytes.Length == 0)
				return null;
			using (var stream = new MemoryStream(bytes))
				return Load(stream);
		}

		static BitmapImage Load(Stream stream)
		{
			stream.Position = 0;
			var image = new BitmapImage();
			image.BeginInit();
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.StreamSource = stream;
			image.EndInit();
			image.Freeze();
			return image;
		}
	}
}
