/*
 * Finds the COM port of a connected TED2 USB-serial device by reading the Windows registry under
 * HKEY_LOCAL_MACHINE. IsAnyTED2Connected scans the values under the usbser service's Enum key for
 * one that contains the device's USB path. GetTED2ComPort runs that check first. It then
 * intersects two port lists: the usbser ports currently mapped under
 * HARDWARE\DEVICEMAP\SERIALCOMM, and the PortName values of the device instances under
 * SYSTEM\CurrentControlSet\Enum\USB. The class keeps no state between calls and reads only
 * constants.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace evdaro.Communication.Timing.Daldemex
{
    public static class Ted2ComPortHelper
    {
        private const string intVID = "VID_0CA4";
        private const string intPID = "PID_0001";
        private const string intFullId = "VID_0C4A&PID_0003";

        private const string cSystem = "SYSTEM";
        private const string cCurrentControlSet = "CurrentControlSet";
        private const string cServices = "Services";
        private const string cUsbser = "usbser";
        private const string cUsb = "USB";
        private const string cEnum = "Enum";
        private const string cHardware = "HARDWARE";
        private const string cDeviceMap = "DEVICEMAP";
        private const string cSerialComm = "SERIALCOMM";
        private const string cOGuid = "0000";
        private const string cDeviceParameters = "Device Parameters";
        private const string cPortName = "PortName";

        private const string UsbPathD3 = "USB\\VID_0C4A&PID_0003";

        /// <summary>
        /// prüft, ob der Treiber für TED2 auf dem PC installiert ist
        /// </summary>
        /// <returns></returns>
        static RegistryKey GetDeviceKey()
        {
            // RegistryKey.OpenSubKey returns null for a missing key, so a missing intermediate key
            // makes the next call in the chain throw NullReferenceException. IsAnyTED2Connected
            // catches that exception and reports false.
            return Registry.LocalMachine
               .OpenSubKey(cSystem)
               .OpenSubKey(cCurrentControlSet)
               .OpenSubKey(cServices)
               .OpenSubKey(cUsbser)
               .OpenSubKey(cEnum);
        }

        /// <summary>
        /// prüft, ob aktuell am PC ein Ted2 angeschlossen ist
        /// </summary>
        /// <returns></returns>
        public static bool IsAnyTED2Connected()
        {
            try
            {
                RegistryKey usbserKey = GetDeviceKey();
                if (usbserKey != null)
                {
                    // The Enum key lists one value per enumerated device. Only value names that
                    // parse as integers are inspected, and all other value names are skipped.
                    string[] enumerators = usbserKey.GetValueNames();
                    for (int keyIndex = 0; keyIndex < enumerators.Length; keyIndex++)
                    {
                        if (int.TryParse(enumerators[keyIndex], out int _))
                        {
                            string val = (string)usbserKey.GetValue(enumerators[keyIndex]);
                            // The match is an ordinal, case-sensitive substring test, so any entry
                            // whose value contains the USB path counts as a connected device.
                            if (!string.IsNullOrEmpty(val) && val.Contains(UsbPathD3))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            // Reached when the key is missing, no entry matches, or any exception was swallowed
            // above.
            return false;
        }
        static public string GetTED2ComPort()
        {
            if (IsAnyTED2Connected())
            {
                // The connected list is built once, and each installed port is tested against it
                // in enumeration order.
                List<string> armedUsbPorts = GetAllConnectedComPorts();
                foreach (string installedPort in GetAllInstalledComPorts())
                {
                    // The first installed port that is also connected wins. For example, installed
                    // [COM3, COM7] and connected [COM7] returns "COM7".
                    if (armedUsbPorts.Contains(installedPort)) return installedPort;
                }
            }

            // An empty string means that either no device was detected or none of its installed
            // ports is currently mapped.
            return string.Empty;
        }

        static public List<string> GetAllConnectedComPorts()
        {
            // The null check below covers only the SERIALCOMM key itself. A missing HARDWARE or
            // DEVICEMAP key throws, and nothing in this method catches it.
            RegistryKey hardwareKey = Registry.LocalMachine
                .OpenSubKey(cHardware)
                .OpenSubKey(cDeviceMap)
                .OpenSubKey(cSerialComm);

            List<string> ports = new List<string>();

            if (hardwareKey != null)
            {
                foreach (string name in hardwareKey.GetValueNames())
                {
                    // The value name under SERIALCOMM is the kernel device name and must name the
                    // usbser driver. The port is kept only when its value contains "COM".
                    if (name.IndexOf(cUsbser, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Here the value data is the port name, such as "COM5", as opposed to the
                        // value name.
                        string port = (string)hardwareKey.GetValue(name);
                        if (port.Contains("COM"))
                        {
                            ports.Add(port);
                        }
                    }
                }
            }
            return ports;
        }

        static public List<string> GetAllInstalledComPorts()
        {
            List<string> ports = new List<string>();

            RegistryKey localMachine = Registry.LocalMachine
                .OpenSubKey(cSystem)
                .OpenSubKey(cCurrentControlSet)
                .OpenSubKey(cEnum);

            // Each subkey name under Enum\USB is a hardware id, and each of its subkeys is one
            // device instance.
            RegistryKey usbKey = localMachine.OpenSubKey(cUsb);

            foreach (string baseId in usbKey.GetSubKeyNames())
            {
                // The comparison is exact and case-sensitive, so only instances filed under
                // intFullId are examined.
                if (baseId.Equals(intFullId))
                {
                    foreach (string instanceId in usbKey.OpenSubKey(baseId).GetSubKeyNames())
                    {
                        // The Device Parameters key can be absent for an instance, and such an
                        // instance is skipped by the null check.
                        RegistryKey deviceParmsKey = usbKey.OpenSubKey(baseId).OpenSubKey(instanceId).OpenSubKey(cDeviceParameters);
                        if (deviceParmsKey != null)
                        {
                            foreach (string name in deviceParmsKey.GetValueNames())
                            {
                                if (name.Contains(cPortName))
                                {
                                    // Only the first value whose name contains "PortName" is
                                    // taken, so each instance contributes at most one port. The
                                    // list can still hold several ports when several instances
                                    // exist.
                                    ports.Add((string)deviceParmsKey.GetValue(name));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return ports;
        }
    }
}
