/*
 * Runs a dialog for editing the camera manager's settings, bound directly to that settings object.
 * Adding or removing a camera replaces the whole camera array, rebinds the list box to the new
 * array, and sets a flag. When the window closes, that flag triggers a message saying a restart is
 * needed. Button and list states are recomputed after every change to the selection or the list.
 * Closing also stops the application version detection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using evdaro.CameraCapture;
using evdaro.UserInterface;


namespace IDCam.Library;


public partial class IDCamSettingsWindow
{

  /// <summary>
  /// Shared with the settings-editor window opened from the label handler; meant to be set by the
  /// one-argument constructor.
  /// </summary>
  CameraManager cameraManager;
  /// <summary>
  /// Set by every add or delete and never cleared, so one change is enough to trigger the restart
  /// message on close.
  /// </summary>
  bool showRestartRequired;
  

  public IDCamSettingsWindow(CameraManager cameraManager)
  {


    this.cameraManager = cameraManager;

    // These presets are assigned before InitializeComponent, so they are in place when the XAML
    // builds those controls. If ApplicationVersion is null, the presets become null.
    AxisMjpegCameraSettingsControl.IpPresets = cameraManager.ApplicationVersion?.IpPrestsAxisCamera;
    DaldemexOptiC3CameraSettingsControl.IpPresets = cameraManager.ApplicationVersion?.IpPresetsDaldemexOptiC3;

    // The DataContext is set before InitializeComponent so that the XAML bindings resolve against
    // the settings from the start.
    DataContext = cameraManager.Settings;
    InitializeComponent();

    // The items are added in the enum's declaration order, each shown as its translated name.
    foreach(var arrivalSensMode in Enum.GetNames(typeof(Settings.ArrivalDirections)))
    {
      ArrivalDirectionsComboBox.Items.Add(Translation.GetText(arrivalSensMode));
    }

    // This loop walks the live camera instances, not the settings array.
    foreach(var camera in cameraManager.Cameras)
    {
      
      // Each DALDEMEX OPTIc3 camera's settings get a reference back to their live camera instance
      // through InstanceTag.
      if(camera is DaldemexOptiC3Camera)
      {
        (camera as DaldemexOptiC3Camera).Settings.InstanceTag = camera as DaldemexOptiC3Camera;
      }

    }
  }



  /// <summary>
  /// This constructor leaves cameraManager null, so the handlers that use it only work on windows
  /// built with the other constructor.
  /// </summary>
  public IDCamSettingsWindow() =>
    InitializeComponent();


  void Loaded_RefreshStateOfControls(object _, RoutedEventArgs __) =>
    RefreshStates();
  

  void OK_Clicked(object _, RoutedEventArgs __) =>
    DialogResult = true;
  

  void Closing_DisplayRestartRequiredMessage(object _, CancelEventArgs __)
  {

    if(showRestartRequired)
    {
      MessageBox.Show(Translation.GetText("Programmen måste startas om för att ändingar i Camera Settings ska tas i bruk."), Translation.GetText("Information"), 
                 MessageBoxButton.OK, MessageBoxImage.Asterisk);
    }

    // This runs on every close, whether or not the restart message was shown.
    cameraManager.ApplicationVersion.StopVersionDetection();

  }



  void CameraAddButton_Clicked(object _, RoutedEventArgs __)
  {
    AddCameraContextMenu.PlacementTarget = CameraAddButton;
    AddCameraContextMenu.IsOpen = true;
  }


  void CameraDeleteButton_Clicked(object _, RoutedEventArgs __)
  {

    if(CamerasListBox.SelectedItem != null)
    {
      // The array is copied to a list, changed, and stored back as a new array. ItemsSource is
      // then reassigned because the list box would otherwise keep showing the old array.
      var newCameraList = cameraManager.Settings.Cameras.ToList();
      newCameraList.Remove(CamerasListBox.SelectedItem as CameraCaptureSettings);

      cameraManager.Settings.Cameras = newCameraList.ToArray();
      CamerasListBox.ItemsSource = cameraManager.Settings.Cameras;
    }

    RefreshStates();
    showRestartRequired = true;

  }


  void CamerasListBox_SelectionChanged(object _, SelectionChangedEventArgs __) =>
    RefreshStates();
  

  void RefreshStates()
  {
    // Delete is enabled only with a selection, and is hidden entirely when the list is empty.
    CameraDeleteButton.IsEnabled = CamerasListBox.SelectedItem != null;
    DirectShowCameraRemoveImage.Opacity = CamerasListBox.SelectedItem != null ? 1.0 : 0.5;

    CameraDeleteButton.Visibility = CamerasListBox.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
  }
  

  void AddAxisMjpegCameraMenuItem_Clicked(object _, RoutedEventArgs __) =>
    AddCamera(new AxisMjpegCameraCaptureSettings());
  

  void AddMjpegCameraMenuItem_Clicked(object _, RoutedEventArgs __) =>
    AddCamera(new MjpegCameraCaptureSettings());
  

  void AddDirctShowCameraMenuItem_Clicked(object _, RoutedEventArgs __)
  {

    // This license message is informational only; execution continues to the limit check.
    if(!cameraManager.ApplicationVersion.IsMain)
    {
      MessageBox.Show(Translation.GetText("Med obegränsad licens kan du endast använda en DirectShow-kamera."), Translation.GetText("Informatiom"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
    }

    // For example, with MaxCameras 2 and two cameras already configured, 2 >= 2 holds, so nothing
    // is added.
    if(cameraManager.Settings.Cameras.Length >= cameraManager.ApplicationVersion.MaxCameras)
    {
      MessageBox.Show(Translation.GetText("Du kan inte lägga till fler kameror. Kontakta Galvotra AB om du vill komma i kontakt med vår säljavdelning."), Translation.GetText("Informatiom"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
      return;
    }
    
    AddCamera(new DirectShowCameraCaptureSettings());

  }


  void AddStaticJpegCameraMenuItem_Clicked(object _, RoutedEventArgs __)
  {

    if(!cameraManager.ApplicationVersion.IsMain)
    {
      MessageBox.Show(Translation.GetText("Med obegränsad licens kan du använda upp till två kameror."), Translation.GetText("Information"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
    }

    if(cameraManager.Settings.Cameras.Length >= cameraManager.ApplicationVersion.MaxCameras)
    {
      MessageBox.Show(Translation.GetText("Du kan inte lägga till fler kameror. Kontakta galderia.se support om du vill komma i kontakt med vår säljavdelning."), Translation.GetText("Information"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
      return;
    }
    
    AddCamera(new StaticJpegCameraCaptureSettings());
  

  }


  /// <summary>
  /// AddCamera applies no limit itself; only the DirectShow and static JPEG handlers check
  /// MaxCameras before calling it.
  /// </summary>
  void AddCamera(CameraCaptureSettings cameraSettings)
  {
    var newCameraList = cameraManager.Settings.Cameras.ToList();
    newCameraList.Add(cameraSettings);

    cameraManager.Settings.Cameras = newCameraList.ToArray();
    CamerasListBox.ItemsSource = cameraManager.Settings.Cameras;

    RefreshStates();
    showRestartRequired = true;

  }


  void AddH264CameraMenuItem_Clicked(object _, RoutedEventArgs __) =>
    AddCamera(new H264CameraCaptureSettings());
  

  void MoreSettingsLable_MouseLeftButtonDown(object _0, MouseButtonEventArgs _1)
  {
    // This blocks until the settings editor closes, then closes this window, which runs the
    // Closing handler.
    new EditSettings(cameraManager.Settings).ShowDialog();
    Close();
  }
  

  void AddDaldemexOptiC3MenuItem_Clicked(object _0, RoutedEventArgs _1) =>
    AddCamera(new DaldemexOptiC3CameraSettings());
    

  void AddNdiSourceMenuItem_Clicked(object _, RoutedEventArgs __) =>
    AddCamera(new NdiStreamCaptureSettings());
  

  void AddAircamMenuItem_Clicked(object _0, RoutedEventArgs _1) =>
    AddCamera(new AircamCameraCaptureSettings());
  
}
