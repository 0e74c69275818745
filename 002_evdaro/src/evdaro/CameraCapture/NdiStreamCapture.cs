// Stand-in for the NDI runtime (not available here): the capture only reports that it cannot connect.
using System;
using System.ComponentModel;

namespace evdaro.CameraCapture
{
    [Serializable]
    public class NdiStreamCaptureSettings : CameraCaptureSettings
    {
        public string ComputerName { get; set; }
        public string SourceName { get; set; }

        public override string ToString()
        {
            return "NDI: " + ComputerName + " (" + SourceName + ")";
        }
    }

    /// <summary>
    /// The NDI runtime can't be had here: starting reports that it cannot connect.
    /// </summary>
    public class NdiStreamCapture : CameraCapture
    {
        public NdiStreamCaptureSettings Settings { get; set; }

        public NdiStreamCapture(ISynchronizeInvoke dispatcher, NdiStreamCaptureSettings settings) : base(dispatcher, settings)
        {
            Settings = settings;
        }

        public override bool IsRunning
        {
            get { return false; }
        }

        public override void Start()
        {
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = new NotSupportedException("The NDI runtime is not available here.") });
        }

        public override void Stop()
        {
        }
    }
}
