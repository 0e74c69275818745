// Stands in for P.I. Engineering's X-keys HID library PIEHid64Net.dll: enumerating finds no device here.
namespace PIEHid64Net
{
	public interface PIEDataHandler
	{
		void HandlePIEHidData(byte[] data, PIEDevice sourceDevice, int error);
	}

	public interface PIEErrorHandler
	{
		void HandlePIEHidError(PIEDevice sourceDevices, long error);
	}

	public class PIEDevice
	{
		public bool suppressDuplicateReports;
		public bool callNever;

		public int HidUsagePage { get; private set; }
		public int WriteLength { get; private set; }

		/// <summary>
		/// Lists the attached P.I. Engineering devices; without the vendor driver none is found.
		/// </summary>
		public static PIEDevice[] EnumeratePIE()
		{
			return new PIEDevice[0];
		}

		public int SetupInterface()
		{
			return 0;
		}

		public void SetDataCallback(PIEDataHandler handler)
		{
		}

		public void SetErrorCallback(PIEErrorHandler handler)
		{
		}

		public int WriteData(byte[] data)
		{
			return 0;
		}
	}
}
