/*
 * Carries one camera frame: its encoded bytes, the decoded image and header values such as frame
 * number, timestamp and line rate. A frame built from a file name stays empty until
 * LoadBytesFromFilesystem or LoadImageFromBytes reads the file, parses the header and decodes the
 * image. The Unload methods drop the data, so a later LoadImageFromBytes reads the file again. The
 * static last fields are shared by all instances and hold whatever header was parsed most
 * recently.
 */
using PelraVik;
using System;
using System.Windows.Media.Imaging;
using WebSocketLibrary;
using evdaro.Competition;
using System.IO;
using evdaro.Assorted;
using System.Windows.Controls;
using evdaro.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;
using evdaro.Competition.Camera;
using evdaro.Logging;
using System.Windows;
using evdaro.UI;
using evdaro.Competition.Samplers;
using PelraVik.OptiC3.Analysis;
using System.Runtime.CompilerServices;

namespace PelraVik.OptiC3
{
	[Serializable()]
	public class ImageAndDataReceivedEventArgs : EventArgs, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// One day in microseconds, 86,400,000,000; header timestamps at or above it are wrapped to
		/// a time of day.
		/// </summary>
		public const long c_MaxTimeInMicroSec = ((long)24 * 60 * 60 * 1000000);
		
		[DoNotSerialize()]
		[XmlIgnore()]
		public bool ExceptionOnLoading { get; set; }

		[DoNotSerialize()]
		[XmlIgnore()]
		public byte[] Bytes { get; set; }

		[DoNotSerialize()]
		[XmlIgnore()]
		public BitmapSource Image { get; set; }

		public int CameraIndex { get; set; }

		public string Filename { get; set; }

		public int FrameNumber { get; set; }

		public Time Timestamp { get; set; }

		public DateTime UnixTimestamp { get; set; }

		public Time ComputerTimestamp { get; set; }

		public int LinescanRate { get; set; }

		public int Lines { get; set; }

		public int Height { get; set; }

		public Time TimestampEnd
		{
			get
			{
				// The scan lasts Lines / LinescanRate seconds, so 1000 lines at a rate of 5000
				// give 0.2 s; Lines is only set after an image is decoded.
				return Timestamp + Time.FromSeconds((1.0f / LinescanRate) * Lines);
			}
		}

		public ImageAndDataReceivedEventArgs()
			: base()
		{
		}

		public ImageAndDataReceivedEventArgs(byte[] bytes)
		{
			Bytes = bytes;
			LoadDataFromBytes();
		}

		public ImageAndDataReceivedEventArgs(string filename)
		{
			Filename = filename;
		}

		public string InfoString
		{
			get
			{
				return string.Format("{0} {1}", FrameNumber, Timestamp);
			}
		}

		public string InfoStringWithCameraIndex
		{
			get
			{
				return string.Format("Cam {0} - {1} {2}", CameraIndex, FrameNumber, Timestamp);
			}
		}

		public static DateTime lastDate;
		public static Time lastTimestamp;

		private static int lastFrameNumber;
		public int FramesPerSecond { get; set; }

		public void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public virtual void LoadBytesFromFilesystem()
		{
			if (Bytes == null)
			{
				// A failed read sets ExceptionOnLoading, so the file is not tried again.
				if (!ExceptionOnLoading)
				{
					LoadFromFilesystem();

					LoadDataFromBytes();
				}
			}

			OnPropertyChanged("");
		}

		internal virtual void LoadFromFilesystem()
		{
			try
			{
				Bytes = File.ReadAllBytes(Filename);
			}
			catch (Exception e)
			{
				ExceptionOnLoading = true;
				Logging.DefaultLogging?.Log("Could not load " + Filename, e);
			}
		}

		public virtual void LoadDataFromBytes()
		{
			if (Bytes != null)
			{
				var hdr = new JPEG_HDR_C();
				WsImageConverter.NewExtractTheTimeStamp(ref hdr, Bytes.Length, Bytes);
                
				long tmp = hdr.n64TimeStamp;
				if (tmp >= c_MaxTimeInMicroSec)
				{
					// For example, 90,000,000,000 wraps to 3,600,000,000, which the next line
					// divides to 36,000,000; the wrap keeps that quotient within int range.
					tmp = hdr.n64TimeStamp % c_MaxTimeInMicroSec;
				}
				Timestamp = new Time((int)(tmp / 100), Precision.p1_10000);
				lastTimestamp = Timestamp;

				DateTime startOfEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				// The unwrapped value, read as microseconds since the Unix epoch, is turned into
				// milliseconds here.
				long tmp2 = hdr.n64TimeStamp / 1000;
				UnixTimestamp = startOfEpoch.AddMilliseconds(tmp2);
				lastDate = UnixTimestamp;

				FrameNumber = hdr.n32FrameCount;
				LinescanRate = hdr.n16LineRate;

				lastFrameNumber = FrameNumber;
			}
		}

		public virtual void LoadImageFromBytes(bool doNotTryToLoadFromFilesystem = false)
		{
			if (Bytes == null || Bytes.Length == 0)
			{
				if (doNotTryToLoadFromFilesystem)
				{
					return;
				}

				LoadBytesFromFilesystem();
			}

			if (Image == null)
			{
				var img = Bytes.ToBitmapImage();
				Image = img;
			}

			if (Image != null)
			{
				Height = (int)Image.Height;
				// The image width, not its height, gives the line count.
				Lines = (int)Image.Width;
			}
		}

		public virtual void UnloadAll()
		{
			UnloadBytes();
			UnloadImage();
		}

		public virtual void UnloadBytes()
		{
			Bytes = null;
		}

		public virtual void UnloadImage()
		{
			Image = null;
		}

		public void SaveFrameToFile(string fileName)
		{
			// Bytes must be loaded first.
			File.WriteAllBytes(fileName, Bytes);
		}
	}
}
