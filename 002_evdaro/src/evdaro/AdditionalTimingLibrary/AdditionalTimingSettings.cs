/*
 * Settings for the additional timing module, loaded from an XML file and shown in a property grid
 * through the expandable converter. They hold the sub-settings for the timing port, the USB timer,
 * the IDCam TCP port, OptiExchange, the two windspeed devices and MyLaps X2, each with its own
 * defaults. Load fills in a missing file from a default file before reading it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using evdaro.AdditionalTimingLibrary;
using evdaro.AdditionalTimingLibrary.OptiExchange;
using evdaro.Communication;
using evdaro.Communication.Serial;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Usb;
using evdaro.Communication.Timing.Windspeed;
using evdaro.Competition;
using evdaro.Injection;
using evdaro.Settings;

namespace evdaro.AdditionalTimingLibrary
{
    [TypeConverter(typeof(ExpandableConverter<AdditionalTimingSettings>))]
    public class AdditionalTimingSettings : XMLSettings
    {
        /// <summary>
        /// Property initializers run before this body, so the IDCam client created with
        /// CreateTcpClient is always switched off here until the loaded file turns it back on.
        /// </summary>
        public AdditionalTimingSettings() {
            IDCamPort.Enabled = false;
        }

        ///<summary>
        ///     Time between 2 runners with tags to be considered as duplicate Tags
        ///</summary>
        public Time DuplicateBibsTotzeit { get; set; }= new Time(20000, Precision.p1_10000);

        /// <summary>
        /// The timing port starts with the port name "COMx", so it has to be set before a serial
        /// connection can be made.
        /// </summary>
        public TimingSettings Timing { get; set; } = new TimingSettings() {SerialSettings = new SerialSettings() { Port = "COMx"}}; 
        
        public DaldemexTimyUsbSettings TimyUsb { get; set; }= new DaldemexTimyUsbSettings() { Enabled = false};

        public Communication.CommunicationSettings IDCamPort { get; set; }= CommunicationSettings.CreateTcpClient("127.0.0.1", 8758, true); 

        [Browsable(false)] public TimyWindspeedSettings Windspeed { get; set; } = new TimyWindspeedSettings(); 

        public string Channel { get; set; } = "";

        public OptiExchangeSettings OptiExchange { get; set; }= new OptiExchangeSettings();
        
        [Browsable(false)]
        public enumConnectionState LastTimingPortConnectionState { get; set; }= enumConnectionState.Disconnected;
        
        public TimetronicWindspeedSettings TimetronicWindspeed { get; set; }= new TimetronicWindspeedSettings();
        public bool RaceResultIgnoreStoredPassings { get; set; } = true;
        public MyLapsX2AtlSettings MyLapsX2 { get; set; }= new MyLapsX2AtlSettings();
        public string RaceResultVersion { get; set; }

        /// <summary>
        /// If the file is missing, DefaultIDCamSettings.xml from the same folder is copied in its
        /// place, and any error during that copy is ignored. Reading then goes ahead; if it fails,
        /// the message is shown in a message box and the exception is thrown again to the caller.
        /// </summary>
        public static AdditionalTimingSettings Load(string filename)
        {
            try
            {
                //try copying default settings from default file
                try
                {
                    if (!File.Exists(filename))
                    {
                        File.Copy(Path.Combine(Path.GetDirectoryName(filename), @"DefaultIDCamSettings.xml"),filename);
                    }
                }
                catch (Exception ex)
                {
                }
                return LoadFromFile<AdditionalTimingSettings>(filename);
            }
            catch (Exception ex)
            {
                MessageBox .Show(ex.Message);
                throw ex;
            }
        }
    }

    
}
