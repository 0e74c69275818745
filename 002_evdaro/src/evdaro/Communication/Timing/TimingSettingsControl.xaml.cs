using System.Windows;
using System.Windows.Controls;
using evdaro.Assorted;
using System;

namespace evdaro.Communication.Timing
{
  /// <summary>
  /// Interaction logic for TimingSettingsControl.xaml
  /// </summary>
  public partial class TimingSettingsControl : UserControl
  {
    TimingSettings settings;
    SupportedTimingDeviceFacade hardwareDevices;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimingSettingsControl"/> class.
    /// </summary>
    public TimingSettingsControl()
    {
      this.InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Get settings parameter
      this.settings = this.DataContext as TimingSettings;
      // Without TimingSettings as DataContext the device list is never loaded.
      if (this.settings == null) return;

      // Load supported devices
      this.hardwareDevices = SupportedTimingDeviceFacade.CreateForStandardOnly(this.settings.Device);
      this.DevicesComboBox.DataContext = this.hardwareDevices;
    }

    private void DevicesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The DataContext is read again on every change instead of using the value cached at load.
      this.settings = this.DataContext as TimingSettings;

      Devices oldDevice = this.settings.Device;
      // SelectedItem must be a TimingDevice; a null selection throws here.
      Devices newDevice = (this.DevicesComboBox.SelectedItem as TimingDevice).Device;
      // Defaults are applied only on a real device change, so selecting the same device keeps the
      // user's edits.
      if (newDevice != this.settings.Device)
      {
        this.settings.Device = newDevice;
        this.settings.AppyDefaultSettings();
        // An empty property name tells bindings that all properties changed, so every bound field
        // refreshes after the merge.
        this.settings.OnPropertyChanged("");
      }

      // Raised even when the device did not change; in that case OldDevice equals NewDevice.
      this.DeviceChanged.OnEvent(this, new TimingSettingsDeviceChangedEventArgs() { NewDevice = newDevice, OldDevice = oldDevice });
    }

    /// <summary>
    /// Occurs when [device changed].
    /// </summary>
    public event EventHandler<TimingSettingsDeviceChangedEventArgs> DeviceChanged;

    private void RestoreDefaultButton_Click(object sender, RoutedEventArgs e)
    {
      this.settings = this.DataContext as TimingSettings;
      // Replaces the user's connection values with the current device's defaults and throws for
      // devices without defaults.
      this.settings.AppyDefaultSettings();
      this.settings.OnPropertyChanged("");
    }
  }

  /// <summary>
  /// COntains the event data for 
  /// <see cref="TimingSettingsControl.DeviceChanged">DeviceChanged event</see>
  /// </summary>
  public class TimingSettingsDeviceChangedEventArgs : EventArgs
  {
    private Devices oldDevice;

    /// <summary>
    /// Gets or sets the old device.
    /// </summary>
    /// <value>The old device.</value>
    public Devices OldDevice
    {
      get
      {
        return this.oldDevice;
      }
      set
      {
        this.oldDevice = value;
      }
    }

    private Devices newDevice;

    /// <summary>
    /// Gets or sets the new device.
    /// </summary>
    /// <value>The new device.</value>
    public Devices NewDevice
    {
      get
      {
        return newDevice;
      }
      set
      {
        newDevice = value;
      }
    } 
  }
}
