/*
 * Finds the connected PIE HID panels, wraps each configured one in an XKeysDevice and forwards
 * their key changes to KeyStateChanged subscribers. Start chooses the 64-bit or 32-bit library
 * from Assorted.Environment.IsX64; the two start paths differ only in the library used. Key events
 * can be raised on the XKeysDevice background thread that repeats held keys.
 */
using System;
using System.Linq;
using evdaro.Settings;

namespace evdaro.XKeys
{
    public class XKeysManager
    {
        private readonly XKeysManagerSettings _settings;

        public System.Collections.Generic.List<XKeysDevice> Devices { get; set; } = 
            new System.Collections.Generic.List<XKeysDevice>();

        /// <summary>
        /// Creates a new instance and initializes it with the provided settings.
        /// </summary>
        /// <param name="settings">The settings to initialize the instance with.</param>
        public XKeysManager(XKeysManagerSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Starts the manager to listen to key state changes.
        /// </summary>
        public void Start()
        {
            if (Assorted.Environment.IsX64)
            {
                Start64();
            }
            else
            {
                Start32();
            }
        }

        private void Start64()
        {
            // d counts every matching panel, configured or not, so DeviceNumber is the 1-based
            // position among matching panels. Example: with three matching panels and settings
            // only for DeviceNumber 2, only the second is set up and wrapped.
            var d = 0;
            var devices = PIEHid64Net.PIEDevice.EnumeratePIE();
            for (var i = 0; i < devices.Length; i++)
            {
                var device = devices[i];
                // Only panels with usage page 0xc and a 36-byte write length are taken; any other
                // panel is skipped without being counted.
                if (device.HidUsagePage == 0xc && device.WriteLength == 36)
                {
                    var deviceSettings = _settings.Devices.FirstOrDefault(o => o.DeviceNumber == d + 1);
                    if (deviceSettings != null)
                    {
                        device.SetupInterface();
                        device.suppressDuplicateReports = true;

                        var xKeysDevice = new XKeysDevice(this, device, deviceSettings);
                        Devices.Add(xKeysDevice);
                    }
                    d++;
                }
            }
        }
        
        private void Start32()
        {
            var d = 0;
            var devices = PIEHid32Net.PIEDevice.EnumeratePIE();
            for (var i = 0; i < devices.Length; i++)
            {
                var device = devices[i];
                if (device.HidUsagePage == 0xc && device.WriteLength == 36)
                {
                    var deviceSettings = _settings.Devices.FirstOrDefault(o => o.DeviceNumber == d+1);
                    if (deviceSettings != null)
                    {
                        device.SetupInterface();
                        device.suppressDuplicateReports = true;
                                    
                        var xKeysDevice = new XKeysDevice(this, device, deviceSettings);
                        Devices.Add(xKeysDevice);
                    }
                    d++;
                }
            }
        }

        /// <summary>
        /// Raised for presses and releases and again for every repeat of a held key, with IsDown
        /// telling presses from releases.
        /// </summary>
        public event EventHandler<XKeysKeyEventArgs> KeyStateChanged;

        internal bool OnKeyDown(XKeysDevice device, KeyState key)
        {
            var args = new XKeysKeyEventArgs
            {
                DeviceNumber = device.Settings.DeviceNumber,
                Column = key.Column,
                Row = key.Row,
                IsDown = true
            };

            KeyStateChanged?.Invoke(this, args);

            // With no subscribers IsHandled stays false, so the device lights the key red.
            return args.IsHandled;
        }

        internal void OnKeyUp(XKeysDevice device, KeyState key)
        {
            var args = new XKeysKeyEventArgs
            {
                DeviceNumber = device.Settings.DeviceNumber,
                Column = key.Column,
                Row = key.Row,
                IsDown = false
            };

            // Any IsHandled a subscriber sets on a key-up is ignored.
            KeyStateChanged?.Invoke(this, args);
        }
    }
}
