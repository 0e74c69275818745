/*
 * Builds dongles from the serial numbers of USB storage devices listed in the registry, optionally
 * adds caller-supplied dongles, then ORs in key bits from password-decrypted key file records
 * whose serial matches. The file is split into records and fields by separator constants, and each
 * valid record gives an upper-cased serial and an integer key. HasKey and HasUsbKey ask whether
 * any dongle's key holds every bit of a requested mask. Registry and file failures are caught, so
 * they only give fewer dongles or keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace evdaro.ElneLia
{
    /// <summary>
    /// Reads the connected USB sticks and combines them with the keys stored in an encrypted key file
    /// </summary>
    public class DongleReader<T> where T : UsbDongle, new()
    {
        private const string RecordSeparator = "RECORD_SEPARATOR";
        private const string FieldSeparator = "FIELD_SEPARATOR";
        private const string SerialNumberIgnoredText = "SERIAL_IGNORED_TEXT";
        private const string UsbSerialNumberIgnoredText = "USB_SERIAL_IGNORED_TEXT";

        private readonly string password;
        /// <summary>
        /// Only GetDongles appends these. They join the list by reference, so merging file keys
        /// changes these objects, and the change carries over to later calls.
        /// </summary>
        public List<T> AdditionalDongles;
        private readonly string filename = "";

        public DongleReader(string filename, string password)
        {
            this.filename = filename;
            this.password = password;
        }

        /// <summary>
        /// True when some dongle has every bit of key set; for example, key 6 matches a dongle key
        /// of 7 (7 &amp; 6 = 6) but not 4. A key of 0 is true whenever any dongle exists.
        /// </summary>
        public bool HasKey(int key)
        {
            return GetDongles().FirstOrDefault(dongle => (dongle.Key & key) == key) != null;
        }

        /// <summary>
        /// Same bit test, but without the additional dongles and with the USB ignore text used for
        /// matching.
        /// </summary>
        public bool HasUsbKey(int key)
        {
            return GetUsbDongles().FirstOrDefault(dongle => (dongle.Key & key) == key) != null;
        }

        public List<T> GetDongles()
        {
            List<T> dongles = GetUsbDevices().Select(device => new T { SerialNumber = device.SerialNumber }).ToList();

            if (AdditionalDongles != null && AdditionalDongles.Count > 0)
            {
                dongles.AddRange(AdditionalDongles);
            }

            // File keys only merge onto dongles that already exist and never add new ones, so with
            // no dongles the file is not read.
            if (dongles.Count > 0 && File.Exists(filename))
            {
                foreach (FileDongle fileDongle in ReadFileDongles(filename, password))
                {
                    // Ignores case and removes every occurrence of SerialNumberIgnoredText from
                    // both serials; an empty serial on either side never matches. Only the first
                    // match gets the key.
                    T dongle = dongles.FirstOrDefault(d =>
                        !string.IsNullOrEmpty(fileDongle.Serialnumber)
                        && !string.IsNullOrEmpty(d.SerialNumber)
                        && string.Equals(d.SerialNumber.Replace(SerialNumberIgnoredText, ""), fileDongle.Serialnumber.Replace(SerialNumberIgnoredText, ""), StringComparison.InvariantCultureIgnoreCase));

                    if (dongle != null)
                    {
                        // OR accumulates the bits of several records for one serial; keys 1 and 4
                        // give 5.
                        dongle.Key |= fileDongle.Key;
                    }
                }
            }

            return dongles;
        }

        public List<T> GetUsbDongles()
        {
            List<T> dongles = GetUsbDevices().Select(device => new T { SerialNumber = device.SerialNumber }).ToList();

            if (dongles.Count > 0 && File.Exists(filename))
            {
                foreach (FileDongle fileDongle in ReadFileDongles(filename, password))
                {
                    // Uses UsbSerialNumberIgnoredText instead. Both serials come from upper-cased
                    // strings here, so neither is null.
                    T dongle = dongles.FirstOrDefault(d =>
                        string.Equals(d.SerialNumber.Replace(UsbSerialNumberIgnoredText, ""), fileDongle.Serialnumber.Replace(UsbSerialNumberIgnoredText, ""), StringComparison.InvariantCultureIgnoreCase));

                    if (dongle != null)
                    {
                        dongle.Key |= fileDongle.Key;
                    }
                }
            }

            return dongles;
        }

        /// <summary>
        /// One new dongle per file record, with no USB matching and duplicates kept; empty if the
        /// file is missing or cannot be read.
        /// </summary>
        protected List<T> GetFileDongles()
        {
            List<T> dongles = new List<T>();

            if (File.Exists(filename))
            {
                foreach (FileDongle fileDongle in ReadFileDongles(filename, password))
                {
                    dongles.Add(new T { SerialNumber = fileDongle.Serialnumber, Key = fileDongle.Key });
                }
            }

            return dongles;
        }

        private List<FileDongle> ReadFileDongles(string file, string filePassword)
        {
            List<FileDongle> fileDongles = new List<FileDongle>();

            try
            {
                // An exception from reading, decrypting or parsing goes to the catch below, which
                // returns the records collected so far.
                string content = evdaro.Encryption.Encryption.Decrypt(File.ReadAllText(file), filePassword);

                foreach (string line in content.Split(new[] { RecordSeparator }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }

                    // A record needs at least two fields and an integer second field. Extra fields
                    // are ignored and bad records are skipped; for example, abc FIELD_SEPARATOR 5
                    // gives serial ABC with key 5.
                    string[] parts = line.Trim().Split(new[] { FieldSeparator }, StringSplitOptions.None);
                    if (parts.Length >= 2 && int.TryParse(parts[1], out int key))
                    {
                        fileDongles.Add(new FileDongle { Serialnumber = parts[0].ToUpper(), Key = key });
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return fileDongles;
        }

        private List<UsbDevice> GetUsbDevices()
        {
            return GetUsbDevicesUsingRegistry();
        }

        private List<UsbDevice> GetUsbDevicesUsingRegistry()
        {
            List<UsbDevice> devices = new List<UsbDevice>();

            try
            {
                using (RegistryKey enumKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\USBSTOR\\Enum"))
                {
                    if (enumKey != null)
                    {
                        // If Count is missing, the cast throws and the outer catch returns an
                        // empty list.
                        int count = (int)enumKey.GetValue("Count");
                        for (int i = 0; i < count; i++)
                        {
                            try
                            {
                                // The serial is the last backslash segment, upper-cased, with &
                                // and _ removed; for example, USB\VID_1234&PID_5678\ab_c&1 gives
                                // ABC1. A failing entry is skipped and the loop continues.
                                string[] segments = ((string)enumKey.GetValue(i.ToString())).Split(new[] { "\\" }, StringSplitOptions.None);
                                string serialNumber = segments[segments.Length - 1].ToUpper();
                                serialNumber = serialNumber.Replace("&", "").Replace("_", "");

                                devices.Add(new UsbDevice { DisplayName = serialNumber, SerialNumber = serialNumber });
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return devices;
        }
    }
}
