/*
 * Builds the device lists and current selections for timing-device pickers. The static constructor
 * makes one TimingDevice per Devices value, sorted by localized Name, into AllDevices. Each
 * instance filters AllDevices into SupportedDevices and takes the USB subset from that list. It
 * then picks SelectedDevice and SelectedUsbDevice, falling back to the first entry of the matching
 * list when the requested device is absent. The factory overloads differ only in the fixed default
 * they pass for the selection the caller omits, and in whether they use GlobalSupportedDevices or
 * the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using evdaro.Wpf;

namespace evdaro.Communication.Timing
{
    public class SupportedTimingDeviceFacade : NotifyPropertyChanged
    {
        /// <summary>
        /// Filled once by the static constructor. Every facade filters this same list, so all
        /// instances share the same TimingDevice objects.
        /// </summary>
        private static List<TimingDevice> allDevices;

        /// <summary>
        /// Default wanted set for the overloads without a list. It is public and mutable, and
        /// Create copies it, so a later edit affects only facades created afterwards.
        /// </summary>
        public static List<Devices> GlobalSupportedDevices = new List<Devices>()
        {
            Devices.Daldemex_Comet_Memotimer,
            Devices.Daldemex_Comet_Stopwatch,
            Devices.Daldemex_S3,
            Devices.Daldemex_S4_Channel,
            Devices.Daldemex_Tdc_4000,
            Devices.Daldemex_Tdc_8000,
            Devices.Daldemex_Tdc_8000_Speed,
            Devices.Daldemex_Timy_Backup,
            Devices.Daldemex_Timy_PCTimer,
            Devices.Daldemex_Timy_Speed,
            Devices.Daldemex_Timy_Stopwatch,
            Devices.Daldemex_Timy_TrackTimer,
            Devices.Daldemex_SelftimerSF3,
            Devices.Daldemex_Timy_ParallelDiff,
            Devices.Daldemex_Tdc_8000_Parallel,
            Devices.Daldemex_Mt1,
            Devices.Microgate_Rei2
        };
        public static List<TimingDevice> AllDevices { get => allDevices; set => allDevices = value; }

        private IList<Devices> desiredSupportedDevices;

        private List<TimingDevice> supportedDevices;
        public List<TimingDevice> SupportedDevices { get => supportedDevices; set => supportedDevices = value; }

        private List<TimingDevice> supportedUsbDevices;
        public List<TimingDevice> SupportedUsbDevices { get => supportedUsbDevices; set => supportedUsbDevices = value; }

        public static SupportedTimingDeviceFacade CreateForStandardOnly(Devices selectedDevice)
        {
            // The USB device argument is fixed to Daldemex_Timy_Backup, which is in the global list.
            return Create(selectedDevice, Devices.Daldemex_Timy_Backup);
        }

        /// <summary>
        /// Passes a fixed standard device, which the constructor checks against SupportedDevices
        /// and replaces with the first entry if absent.
        /// </summary>
        public static SupportedTimingDeviceFacade CreateForUsbOnly(Devices selectedUsbDevice)
        {
            return Create(Devices.Daldemex_Comet_Memotimer, selectedUsbDevice);
        }
        public static SupportedTimingDeviceFacade Create(Devices selectedDevice, Devices selectedUsbDevice)
        {
            // Copying gives each facade its own list, independent of GlobalSupportedDevices.
            return new SupportedTimingDeviceFacade(selectedDevice, selectedUsbDevice,
                new List<Devices>(GlobalSupportedDevices));
        }

        /// <summary>
        /// Uses the same fixed USB default as the one-argument overload but filters by the caller's
        /// list.
        /// </summary>
        public static SupportedTimingDeviceFacade CreateForStandardOnly(Devices selectedDevice, IList<Devices> supportedDevices)
        {
            return Create(selectedDevice, Devices.Daldemex_Timy_Backup, supportedDevices);
        }

        public static SupportedTimingDeviceFacade CreateForUsbOnly(Devices selectedUsbDevice, IList<Devices> supportedDevices)
        {
            return Create(Devices.Daldemex_Comet_Memotimer, selectedUsbDevice, supportedDevices);
        }
        public static SupportedTimingDeviceFacade Create(Devices selectedDevice, Devices selectedUsbDevice, IList<Devices> supportedDevices)
        {
            return new SupportedTimingDeviceFacade(selectedDevice, selectedUsbDevice, supportedDevices);
        }



        static SupportedTimingDeviceFacade()
        {
            AllDevices = new List<TimingDevice>();

            foreach (var value in System.Enum.GetValues(typeof(Devices)))
            {
                var d = new TimingDevice((Devices)value);
                AllDevices.Add(d);
            }

            // Sorting by Name puts the lists in localized text order, so the order of devices can
            // differ between languages.
            AllDevices = AllDevices.OrderBy(a => a.Name).ToList();
        }

        /// <summary>
        /// SetSupportedDevices must run first, because both selections are searched for in the
        /// lists it builds. For example, if selectedDevice is not in supportedDevices,
        /// SelectedDevice becomes the first supported entry in Name order.
        /// </summary>
        public SupportedTimingDeviceFacade(Devices selectedDevice, Devices selectedUsbDevice, IList<Devices> supportedDevices)
        {
            SetSupportedDevices(supportedDevices);

            //Looking for selected device, and if not found take the first supported device
            SelectedDevice = SupportedDevices.FirstOrDefault(a => a.Device == selectedDevice);

            // With an empty supported list the selection stays null.
            if (SelectedDevice == null)
                SelectedDevice = SupportedDevices.FirstOrDefault();

            //Looking for selected usb device, and if not found take the first supported usb device
            SelectedUsbDevice = SupportedUsbDevices.FirstOrDefault(a => a.Device == selectedUsbDevice);

            if (SelectedUsbDevice == null)
                SelectedUsbDevice = SupportedUsbDevices.FirstOrDefault();
        }

        public void SetSupportedDevices(IList<Devices> supportedDevices)
        {
            // The caller's list is copied, so later changes to it do not alter this facade's
            // filter.
            this.desiredSupportedDevices = new List<Devices>(supportedDevices);

            SupportedDevices = new List<TimingDevice>();

            // Walking AllDevices keeps its Name order whatever the order of supportedDevices. A
            // duplicate in the wanted set still yields one entry per device.
            SupportedDevices = AllDevices.Where(a => desiredSupportedDevices.Contains(a.Device)).ToList();
            // USB devices are those whose enum name contains "_timy_" in any casing, e.g.
            // Daldemex_Timy_Speed qualifies and Daldemex_S3 does not.
            SupportedUsbDevices = SupportedDevices.Where(a => a.Device.ToString().ToLower().Contains("_timy_")).ToList();

            OnPropertyChanged(nameof(SupportedDevices));
        }




        private TimingDevice selectedDevice;
        public TimingDevice SelectedDevice
        {
            get
            {
                return selectedDevice;
            }
            set
            {
                // Stores any value as given, including null or a device outside SupportedDevices,
                // and raises the change notification.
                selectedDevice = value;
                OnPropertyChanged(nameof(SelectedDevice));
            }
        }


        private TimingDevice selectedUsbDevice;
        public TimingDevice SelectedUsbDevice
        {
            get
            {
                return selectedUsbDevice;
            }
            set
            {
                selectedUsbDevice = value;
                OnPropertyChanged(nameof(SelectedUsbDevice));
            }
        }
    }

    /// <summary>
    /// Pairs a Devices value with its display Name, which is looked up in the localized texts by
    /// the enum name.
    /// </summary>
    public class TimingDevice
    {
        private Devices device;

        public Devices Device
        {
            get
            {
                return device;
            }
            set
            {
                device = value;
            }
        }

        private string name;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }



        public TimingDevice(Devices device)
        {
            this.Device = device;
            this.Name = evdaro.Communication.Timing.Localization.Localization.GetText(device.ToString());
        }

        /// <summary>
        /// Returns the enum name, not the localized Name, so text built from ToString does not
        /// change with the language.
        /// </summary>
        public override string ToString()
        {
            return Device.ToString();
        }
    }
}
