// Stand-in for the DirectShow device API (a Windows host API that is not here): the capture only reports that it cannot connect.
using System;
using System.ComponentModel;

namespace evdaro.CameraCapture
{
    [Serializable]
    public class DirectShowCameraCaptureSettings : CameraCaptureSettings
    {
        public override string ToString()
        {
            return "DirectShow";
        }
    }

    /// <summary>
    /// DirectShow is a Windows host API that is not here: starting reports that it cannot connect,
    /// and there is no property page to show.
    /// </summary>
    public class DirectShowCameraCapture : CameraCapture
    {
        public DirectShowCameraCaptureSettings Settings { get; set; }

        public DirectShowCameraCapture(ISynchronizeInvoke dispatcher, DirectShowCameraCaptureSettings settings) : base(dispatcher, settings)
        {
            Settings = settings;
        }

        public override bool IsRunning
        {
            get { return false; }
        }

        public override void Start()
        {
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = new NotSupportedException("DirectShow is not available here.") });
        }

        public override void Stop()
        {
        }

        public void RequestShowPropertyPage()
        {
        }

        public void RequestShowPinPropertyPage()
        {
        }
    }
}
