/*
 * Finds the serial port of a connected USB device with the hardware ID VID_0C4A&PID_0001 by
 * reading the Windows registry under HKEY_LOCAL_MACHINE. IsAnyMT1Connected first checks the usbser
 * driver's Enum key for a device entry holding that ID. GetMT1ComPort then returns the first port
 * name registered under that ID's Enum\USB instances that is also listed in
 * HARDWARE\DEVICEMAP\SERIALCOMM. Every call reads the registry afresh.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace evdaro.Communication.Timing.Daldemex
{
    public static class Mt1ComPortHelper
    {
        private const string VID = "VID_0CA4";
        private const string PID = "PID_0001";
        private const string VIDPID = "VID_0C4A&PID_0001";
        private const string SYSTEM = "SYSTEM";
        private const string CCS = "CurrentControlSet";
        private const string SERVICES = "Services";
        private const string USBSER = "usbser";
        private const string USB = "USB";
        private const string ENUM = "Enum";
        private const string HARDWARE = "HARDWARE";
        private const string DEVICEMAP = "DEVICEMAP";
        private const string SERIALCOMM = "SERIALCOMM";
        private const string FOURZEROS = "0000";
        private const string DEVICEPARAMETERS = "Device Parameters";
        private const string PORTNAME = "PortName";
        private const string TIMY = "USB\\VID_0C4A&PID_0001";

        /// <summary>
        /// OpenSubKey returns null for a missing key, so a gap anywhere before the last step makes
        /// the next call in the chain throw; only the final Enum key can come back as null.
        /// </summary>
        private static RegistryKey GetRegistryRoot()
        {
            return Registry.LocalMachine.OpenSubKey("SYSTEM").OpenSubKey("CurrentControlSet").OpenSubKey("Services").OpenSubKey("usbser").OpenSubKey("Enum");
        }

        public static bool IsAnyMT1Connected()
        {
            // Any exception is swallowed and reported as false, such as a missing key in the root
            // chain or a value that is not a string failing the cast.
            try
            {
                RegistryKey subKey = Mt1ComPortHelper.GetRegistryRoot();
                // The body runs at most once because it ends in a break, so the loop only guards
                // against a null Enum key.
                while (subKey != null)
                {
                    string[] valueNames = subKey.GetValueNames();
                    for (int index = 0; index < valueNames.Length; ++index)
                    {
                        string name = valueNames[index];
                        // Only values whose names parse as integers, such as "0", are read as
                        // device entries; every other value name is skipped.
                        if (int.TryParse(name, out int _))
                        {
                            string str = (string)subKey.GetValue(name);
                            if (!string.IsNullOrEmpty(str) && str.Contains("VID_0C4A&PID_0001"))
                                return true;
                        }
                    }
                    break;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static string GetMT1ComPort()
        {
            // Returns an empty string when no device entry is found or when no installed port is
            // currently listed.
            if (Mt1ComPortHelper.IsAnyMT1Connected())
            {
                List<string> connectedComPorts = Mt1ComPortHelper.GetAllConnectedComPorts();
                // A port is returned only if it is in both lists, and the installed list's order
                // decides which one wins: installed COM5, COM7 with connected COM7 gives COM7.
                foreach (string str in Mt1ComPortHelper.GetAllInstalledComPorts())
                {
                    if (connectedComPorts.Contains(str))
                        return str;
                }
            }
            return string.Empty;
        }

        public static List<string> GetAllConnectedComPorts()
        {
            // Only the SERIALCOMM key is null-checked; a missing HARDWARE or DEVICEMAP key throws,
            // and nothing here catches it.
            RegistryKey subKey = Registry.LocalMachine.OpenSubKey("HARDWARE").OpenSubKey("DEVICEMAP").OpenSubKey("SERIALCOMM");
            List<string> allConnectedComPorts = new List<string>();
            if (subKey != null)
            {
                foreach (string valueName in subKey.GetValueNames())
                {
                    // Filtering is on the value name, the kernel device name, so only ports of the
                    // usbser driver (for example "\Device\USBSER000") are taken.
                    if (valueName.IndexOf("usbser", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        string str = (string)subKey.GetValue(valueName);
                        if (str.Contains("COM"))
                            allConnectedComPorts.Add(str);
                    }
                }
            }
            return allConnectedComPorts;
        }

        public static List<string> GetAllInstalledComPorts()
        {
            List<string> allInstalledComPorts = new List<string>();
            // No key in this chain is null-checked and nothing is caught, so a missing key throws
            // to the caller.
            RegistryKey subKey = Registry.LocalMachine.OpenSubKey("SYSTEM").OpenSubKey("CurrentControlSet").OpenSubKey("Enum").OpenSubKey("USB");
            foreach (string subKeyName1 in subKey.GetSubKeyNames())
            {
                if (subKeyName1.Equals("VID_0C4A&PID_0001"))
                {
                    // Each subkey is one device instance; every instance with a Device Parameters
                    // key adds at most one port name.
                    foreach (string subKeyName2 in subKey.OpenSubKey(subKeyName1).GetSubKeyNames())
                    {
                        RegistryKey registryKey = subKey.OpenSubKey(subKeyName1).OpenSubKey(subKeyName2).OpenSubKey("Device Parameters");
                        if (registryKey != null)
                        {
                            foreach (string valueName in registryKey.GetValueNames())
                            {
                                // Any value name containing "PortName" matches, and the break
                                // keeps only the first such value per instance.
                                if (valueName.Contains("PortName"))
                                {
                                    allInstalledComPorts.Add((string)registryKey.GetValue(valueName));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return allInstalledComPorts;
        }
    }
}
