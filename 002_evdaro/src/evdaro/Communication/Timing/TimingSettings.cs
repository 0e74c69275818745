using System;
using System.Linq;
using evdaro.Assorted;
using evdaro.Communication.Timing.Evdaro;
using evdaro.Communication.Timing.Localization;
using evdaro.Communication.Timing.MyLaps;
using evdaro.Communication.Timing.RaceResult;
using evdaro.Communication.Timing.TagHeuer;
using evdaro.Communication.Timing;
using System.ComponentModel;

namespace evdaro.Communication.Timing
{
  /// <summary>
  /// Settings used for connection with a <see cref="Devices">timing device</see>
  /// </summary>
  [Serializable()]
  public class TimingSettings : CommunicationSettings
  {
    private const string catTiming = "Timing";
    private Devices device;

    /// <summary>
    /// Gets or sets the device.
    /// </summary>
    /// <value>The device.</value>
    [Category(catTiming)]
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

    /// <summary>
    /// Is the device index from dropdown.
    /// </summary>
    /// <value>The index of the device.</value>
    [Browsable(false)]
    public int DeviceIndex
    {
      // Exposes the enum as its numeric value for the dropdown, so the enum order must match the
      // item order.
      get
      {
        return (int)this.Device;
      }
      set
      {
        // The cast accepts any integer, even one with no matching Devices member.
        this.Device = (Devices)value;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TimingSettings" /> class.
    /// </summary>
    public TimingSettings()
      :base()
    {
      // Placeholder port and a 9600 baud start value; both are replaced by the stored settings or
      // by AppyDefaultSettings.
      this.SerialSettings.Port = "COMx";
      this.SerialSettings.Baudrate = 9600;
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return this.Device.ToString() + " @ " + base.ToString();
    }

    /// <summary>
    /// Appies the default settings.
    /// </summary>
    public void AppyDefaultSettings()
    {
      TimingSettings defaultSettings = null;
      switch (this.Device)
      {
        case Devices.Daldemex_Tdc_8000:
        case Devices.Daldemex_Tdc_4000:
        case Devices.Daldemex_Comet_Stopwatch:
        case Devices.Daldemex_Comet_Memotimer:
        case Devices.Daldemex_S4_Channel:
        case Devices.Daldemex_S4_Sequential:
        case Devices.Daldemex_Timy_Stopwatch:
        case Devices.Daldemex_Timy_Backup:
        case Devices.Daldemex_Timy_PCTimer:
        case Devices.Daldemex_Timy_LapTimer:
        case Devices.Daldemex_Timy_Speed:
        case Devices.Daldemex_Timy_TrackTimer:
        case Devices.Daldemex_Opti:
        case Devices.Daldemex_Tdc_8000_Speed:
        case Devices.Daldemex_Tdc_8000_ShowJumping:
        case Devices.Daldemex_Tdc_8000_Parallel:
        case Devices.Daldemex_SelftimerSF3:
        case Devices.Daldemex_Timy_ParallelDiff:
        case Devices.Daldemex_Timy_TrainingRef:
        case Devices.evdaro_SerialHandshake:
        case Devices.Daldemex_Mt1:
        case Devices.Daldemex_Ted2:
        case Devices.Daldemex_Asc3:
          // All these Daldemex devices, and the serial handshake device, share one default set.
          defaultSettings = Daldemex.Tdc8000Settings.DefaultTimingSettings;
          break;
        case Devices.Daldemex_S3:
          defaultSettings = Daldemex.Tdc8000Settings.DefaultS3TimingSettings;
          break;
        case Devices.evdaro_TransponderManager:
          defaultSettings = Evdaro.TransponderManager.DefaultTimingSettings;
          break;
        case Devices.MyLaps_Orbits:
          defaultSettings = MyLaps.Orbits.DefaultTimingSettings;
          break;
        case Devices.RaceResult_RaceResultSystem:
          defaultSettings = RaceResult.RaceResultSystem.DefaultTimingSettings;
          break;
        case Devices.TagHeuer_Cp540:
          defaultSettings = TagHeuer.Cp540.DefaultTimingSettings;
          break;
        case Devices.MyLaps_P3Protocol:
          defaultSettings = MyLaps.P3Protocol.DefaultTimingSettings;
          break;
        case Devices.TagHeuer_ChronelecDecoder:
          defaultSettings = TimingDataHandler.DefaultTimingSettings;
          break;
        case Devices.MyLaps_ToolkitTcpIpExporter:
          defaultSettings = MyLaps.ToolkitTcpIpExporter.DefaultTimingSettings;
          break;
        case Devices.DigitechTiming_Master:
          defaultSettings = DigitechTiming.Master.DefaultTimingSettings;
          break;
        case Devices.Macsha_All4One:
          defaultSettings = Macsha.All4One.DefaultTimingSettings;
          break;
        case Devices.Matrix_Powertag:
          defaultSettings = Matrix.Powertag.DefaultTimingSettings;
          break;
        case Devices.Microgate_Rei2:
          defaultSettings = Microgate.Rei2Protocol.DefaultTimingSettings;
          break;

        default:
          throw new NotSupportedException();
      }

      // Merges into this same instance, so only the connection fields copied by MergeSettings
      // change; Device and the serial port name stay as they are.
      this.MergeSettings(this, defaultSettings);
    }

    /// <summary>
    /// Merge the new settings into the source settings
    /// </summary>
    /// <param name="sourceSettings">The source settings.</param>
    /// <param name="newSettings">The new settings.</param>
    public void MergeSettings(TimingSettings sourceSettings, TimingSettings newSettings)
    {
      if (sourceSettings == null || newSettings == null) return;

      sourceSettings.Layer = newSettings.Layer;
      // The delimiter arrays are copied into new arrays, so later edits to these settings do not
      // change the shared defaults.
      sourceSettings.LineBeginDelimiter = newSettings.LineBeginDelimiter.Select(b => b).ToArray();
      sourceSettings.LineEndDelimiter = newSettings.LineEndDelimiter.Select(b => b).ToArray();
      sourceSettings.SerializationMode = newSettings.SerializationMode;
      sourceSettings.SerialSettings.Databits = newSettings.SerialSettings.Databits;
      sourceSettings.SerialSettings.Handshake = newSettings.SerialSettings.Handshake;
      sourceSettings.SerialSettings.Parity = newSettings.SerialSettings.Parity;
      sourceSettings.SerialSettings.Stopbits = newSettings.SerialSettings.Stopbits;
      sourceSettings.SerialSettings.Baudrate = newSettings.SerialSettings.Baudrate;
      sourceSettings.TcpClientSettings.RemotePort = newSettings.TcpClientSettings.RemotePort;
      // Only the remote TCP port and the UDP listening port are copied; other network fields keep
      // their current values.
      sourceSettings.UdpReceiveSettings.ListeningPort = newSettings.UdpReceiveSettings.ListeningPort;
    }

    /// <summary>
    /// Gets the device string.
    /// </summary>
    /// <value>The device string.</value>
    [Browsable(false)]
    public string DeviceString
    {
      get
      {
        // The enum name is used as the localization key, so renaming a member changes its
        // displayed text.
        return Localization.Localization.GetText(this.Device.ToString());
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is daldemex device.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is daldemex device; otherwise, <c>false</c>.
    /// </value>
    [Browsable(false)]
    public bool IsDaldemexDevice
    {
      get
      {
        // These checks depend on the enum naming prefix; for example Daldemex_Timy_Speed counts as
        // both Daldemex and Daldemex Timy.
        return this.Device.ToString().StartsWith("Daldemex");
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is microgate device.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is microgate device; otherwise, <c>false</c>.
    /// </value>
    [Browsable(false)]
    public bool IsMicrogateDevice
    {
      get
      {
        return this.Device.ToString().StartsWith("Microgate");
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is daldemex timy device.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is daldemex timy device; otherwise, <c>false</c>.
    /// </value>
    [Browsable(false)]
    public bool IsDaldemexTimyDevice
    {
      get
      {
        return this.Device.ToString().StartsWith("Daldemex_Timy");
      }
    }
  }
}
