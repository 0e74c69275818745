using System;
using System.Collections.Generic;
using System.ComponentModel;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Usb;
using evdaro.Settings;

namespace IDCam
{
    /// <summary>
    /// The program's timing devices: one port per entry of Settings.Ports (serial, TCP or UDP) and
    /// the Timy USB link. Their channel and passing events reach CameraManager through
    /// TimingPort.TimingEvents and TimyUsb.TimingEvents.
    /// </summary>
    public class IDCamTiming
    {
        public IDCamTiming(ISynchronizeInvoke synchronizeInvoke, IDCamTimingSettings settings)
        {
            Settings = settings;
            TimingPort = new MultipleTiming<Timing, TimingSettings>(synchronizeInvoke, settings.Ports);
            TimyUsb = new DaldemexTimy(synchronizeInvoke, settings.TimyUsb, false);
        }

        public IDCamTimingSettings Settings { get; }

        public MultipleTiming<Timing, TimingSettings> TimingPort { get; }

        public DaldemexTimy TimyUsb { get; }

        /// <summary>
        /// Opens every timing port (again); ports added in the settings since start need a restart.
        /// </summary>
        public void Connect()
        {
            foreach (var port in TimingPort.Ports)
                port.Reconnect();
        }

        public void Disconnect()
        {
            foreach (var port in TimingPort.Ports)
                port.Disconnect();
            TimyUsb.Stop();
        }
    }

    [Serializable]
    [TypeConverter(typeof(ExpandableConverter<IDCamTimingSettings>))]
    public class IDCamTimingSettings : BaseSettings
    {
        public List<TimingSettings> Ports { get; set; } = new List<TimingSettings>();

        public DaldemexTimyUsbSettings TimyUsb { get; set; } = new DaldemexTimyUsbSettings();

        /// <summary>
        /// Channel of the impulses that mark a finish (evaluation markers); sent back to transponder managers.
        /// </summary>
        public string EvaluationMarkerChannel { get; set; } = "";
    }
}
