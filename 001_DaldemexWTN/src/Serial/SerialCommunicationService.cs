using System;
using System.IO.Ports;
using System.Threading;
using Daldemex.WTN.Collections;

namespace Daldemex.WTN.Serial
{
    /// <summary>
    /// Base class for serial communication.
    /// </summary>
    public abstract class SerialCommunicationService
    {
        #region Class variables
        /// <summary>
        /// Recreated on each Start. SendData before Start fails because this is still null.
        /// </summary>
        protected BlockingCollection<byte[]> _dataToSend;
        protected BlockingCollection<SerialPacket> _receivedPackets;
        protected bool _isRunning;

        private Thread _receiveThread;
        private Thread _sendThread;

        protected SerialPort _serialPort;

        protected string _port;
        protected int _baudRate;
        protected Parity _parity;
        protected int _dataBits;
        protected StopBits _stopBits;
        protected bool _rtsCtsEnable;

        protected byte[] _receiveBuffer;
        protected int _receiveBufferOffset;
        #endregion

        #region Properties
        /// <summary>
        /// Add command for delay on sendingf like Thread.Sleep((int)SendDelayMs)
        /// </summary>
        public uint SendDelayMs { get; set; }

        /// <summary>
        /// Delivers whether the serial port is running. 
        /// Must be started manually.
        /// </summary>
        public bool IsRunning { get { return _isRunning; } }

        public SerialPort SerialPort
        {
            get { return _serialPort; }
        }
        #endregion

        #region Public EventHandler

        /// <summary>
        /// Provides notification that a complete data packet has been received.
        /// </summary>
        public event PacketReceivedEventHandler PacketReceivedEvent;

        /// <summary>
        /// Provides notification that an error has been detected on the serial port.
        /// </summary>
        public event SerialErrorReceivedEventHandler ErrorReceivedEvent;

        #endregion

        #region Constructor
        /// <summary>
        /// Contructs an SerialCommunicationService instance for serial communication.
        /// Sets the serial parameters without opening the serial port.
        /// </summary>
        public SerialCommunicationService(string port, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCtsEnable, int receiveBufferSize = 1024)
        {
            _port = port;
            _baudRate = baudRate;
            _parity = parity;
            _dataBits = dataBits;
            _stopBits = stopBits;
            _rtsCtsEnable = rtsCtsEnable;

            _receiveBuffer = new byte[receiveBufferSize];
            _receivedPackets = new BlockingCollection<SerialPacket>();
        }
        #endregion

        #region Perform Task
        /// <summary>
        /// Send thread. Take blocks until data arrives. The delay after each write throttles
        /// back-to-back frames. Write errors are swallowed, and that data is lost.
        /// </summary>
        private void PerformSendTask()
        {
            try
            {
                while (_isRunning)
                {
                    byte[] data = _dataToSend.Take(); //access and remove first element
                    if (data != null)
                    {   
                        try
                        {
                            _serialPort.Write(data, 0, data.Length);
                            if (SendDelayMs > 0)
                            {
                                //Without Sleep Function unstuffed data can't be sended to SJS-BOK
                                Thread.Sleep((int)SendDelayMs);
                            }
                        }
                        catch (Exception)
                        {
                        }
  
                    }
                    else if (_isRunning)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
        }

        /// <summary>
        /// Receive thread. Raises PacketReceivedEvent for each queued packet. Handler exceptions
        /// are logged and do not stop the loop.
        /// </summary>
        private void PerformReceivedTask()
        {
            while (_isRunning)
            {
                try
                {
                    SerialPacket packet = _receivedPackets.Take(); //access and remove first element
                    if (packet != null)
                    {
                        HandleBufferReceived(packet);
                    }
                }
                catch (Exception ex)
                {
                    Utility.Log.DefaultLog.Error("SerialCommunicationService PacketReceivedEvent couldn't be firede, original message: " + ex.StackTrace);
                }
            }
        }
        #endregion

        #region AddReceivedPacket for SerialPacket
        /// <summary>
        /// Called from the serial event thread. Handing off through the queue keeps slow handlers
        /// from blocking serial reads.
        /// </summary>
        protected void AddReceivedPacket(SerialPacket packet)
        {
            _receivedPackets.Add(packet);
        }
        #endregion

        #region Handle PacketReceived
        /// <summary>
        /// Invoked whenever a packet has been received. 
        /// Notifies PacketReceivedEvent.
        /// </summary>
        /// <param name="packet">the received packet</param>
        private void HandleBufferReceived(SerialPacket packet)
        {
            if (PacketReceivedEvent != null)
            {
                PacketReceivedEvent(this, new PacketReceivedEventArgs(packet, _serialPort));
            }
        }
        #endregion

        #region Handle Serial Data/Error Received
        /// <summary>
        /// Abstract method for handling received serial data. 
        /// Implementations should perform complete packet detection.
        /// </summary>
        protected abstract void HandleSerialDataReceived(object sender, SerialDataReceivedEventArgs e);

        /// <summary>
        /// Method for forwarding the received error.
        /// </summary>
        /// <param name="sender">the sender of the event.</param>
        /// <param name="e">error event args.</param>
        protected virtual void HandleErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            if (ErrorReceivedEvent != null)
            {
                ErrorReceivedEvent(sender, e);
            }
        }
        #endregion

        #region Start
        /// <summary>
        /// Starts the communication; this attempts to open the serial port.
        /// </summary>
        /// <exception cref="System.UnauthorizedAccessException">when access to serial port couldn't be established.</exception>
        /// <exception cref="System.Exception">other errors when serial port couldn't be opened.</exception>
        public virtual void Start()
        {
            // Calling Start while running does nothing.
            if (!_isRunning)
            {
                _serialPort = new SerialPort(_port, _baudRate, _parity, _dataBits, _stopBits);
                if (_rtsCtsEnable)
                {
                    // Replaced by the later WriteTimeout of 1000 ms once the port is open.
                    _serialPort.Handshake = Handshake.RequestToSend;
                }
                _serialPort.WriteTimeout = SerialPort.InfiniteTimeout;
                _dataToSend = new BlockingCollection<byte[]>();

                try
                {
                    if (_serialPort.IsOpen)
                    {
                        try
                        {
                            _serialPort.Close();
                            // A short pause after closing before the port is reopened.
                            Thread.Sleep(300);
                        }
                        catch(Exception)
                        {
                            //do nothing
                        }
                    }
                    _serialPort.Open();
                    _serialPort.ReadTimeout = 1000;
                    _serialPort.WriteTimeout = 1000;

                    // Discards bytes that were already pending, so the first frame is not built on
                    // stale input.
                    while (_serialPort.BytesToRead > 0)
                    {
                        _serialPort.ReadByte();
                    }

                    _serialPort.DataReceived += new SerialDataReceivedEventHandler(HandleSerialDataReceived);
                    _serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(HandleErrorReceived);

                    // Must be true before the threads start, because their loops exit at once
                    // while it is false.
                    _isRunning = true;

                    _receiveThread = new Thread(new ThreadStart(this.PerformReceivedTask));
                    _receiveThread.IsBackground = true;
                    _receiveThread.Start();

                    _sendThread = new Thread(new ThreadStart(this.PerformSendTask));
                    _sendThread.IsBackground = true;
                    _sendThread.Start();
                }
                catch (UnauthorizedAccessException ex)
                {
                    Daldemex.WTN.Utility.Log.DefaultLog.Error("SerialCommunicationService", ex);
                    // Logged and rethrown. Rethrowing with "throw ex" resets the stack trace.
                    throw ex;
                }
                catch (Exception ex) // if port cannot be opened
                {
                    Daldemex.WTN.Utility.Log.DefaultLog.Error("SerialCommunicationService", ex);
                    throw ex;
                }
            }
        }
        #endregion

        #region Handle Stop
        /// <summary>
        /// Stops the communication.
        /// </summary>
        public void Stop()
        {
            // Cleared first so the loops end. Interrupt wakes threads blocked in Take or Sleep.
            _isRunning = false;
            if (_serialPort != null)
            {
                try
                {
                    try
                    {
                        if (_sendThread != null)
                        {
                            _sendThread.Interrupt();
                        }
                    }
                    catch 
                    {

                    }
                    try
                    {
                        if (_receiveThread != null)
                        {
                            _receiveThread.Interrupt();
                        }
                    }
                    catch 
                    {

                    }

                    // ErrorReceived stays subscribed, but the port is disposed right after.
                    _serialPort.DataReceived -= new SerialDataReceivedEventHandler(HandleSerialDataReceived);
                    if (_serialPort.IsOpen)
                    {
                        _serialPort.Close();
                    }
                    _serialPort.Dispose();
                }
                catch 
                {

                }
            }
        }
        #endregion

        #region Send Data Handling abstract void SendData
        /// <summary>
        /// Sends the data. Must be implemented. 
        /// Implementations should perform packet assembly before 
        /// queueing the data for sending.
        /// </summary>
        /// <param name="data"></param>
        public abstract void SendData(byte[] data);
        #endregion
    }
}
