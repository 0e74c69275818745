/*
 * Sends RS485 commands through an Rs485CommunicationService and matches replies to them. Start
 * attaches HandlePacketReceived to the service's packet event, so each received packet is parsed
 * on the service's receive thread. A reply to the pending request is stored and releases the
 * semaphore that SendSync waits on. Any other packet is passed on through PacketReceivedEvent, and
 * packets that cannot be parsed go out through InvalidCmdReceivedEvent. SendSync and the handler
 * share one pending-request field and one reply field.
 */
using System;
using System.Text;
using System.IO.Ports;
using Daldemex.WTN.Rs485;
using System.Threading;

namespace Daldemex.WTN.Serial
{
    /// <summary>
    /// Carries the raw bytes of a packet that could not be parsed, as passed to
    /// InvalidCmdReceivedEvent.
    /// </summary>
    public class InvalidCmdArgs 
    {
        public byte[] Data { get; set; }

        public InvalidCmdArgs(byte[] data)
        {
            Data = data;
        }
    }

    public class Rs485CommandController 
    {
        protected Rs485CommunicationService _rs485Comm;
        /// <summary>
        /// Created with no permits and a maximum of one; HandlePacketReceived releases it when a
        /// matching reply arrives, and SendSync waits on it.
        /// </summary>
        protected Semaphore _syncCommandsSem;
        /// <summary>
        /// Set by SendSync while a synchronous exchange is pending and null otherwise; _rspPacket
        /// holds the reply that matched it.
        /// </summary>
        protected Rs485Command _reqPacket;
        protected Rs485Command _rspPacket;
        
        #region EventHandler
        public event PacketReceivedEventHandler PacketReceivedEvent;
        public event InvalidCmdReceivedEventHandler InvalidCmdReceivedEvent;
        protected virtual void OnPacketReceivedEvent(object src, PacketReceivedEventArgs args)
        {
            if (PacketReceivedEvent != null)
                PacketReceivedEvent(src, args);
        }
        protected virtual void OnInvalidCmdReceivedEvent(object src, InvalidCmdArgs args)
        {
            if (InvalidCmdReceivedEvent != null)
                InvalidCmdReceivedEvent(src, args);
        }
        #endregion
        
        #region System.Diagnostics.Stopwatch
        /// <summary>
        /// Exposes the service's stopwatch, the same one that stamps RecvTime on received packets,
        /// so callers can compare against those times; null when no service was given.
        /// </summary>
        public System.Diagnostics.Stopwatch Stopwatch { 
            get {
                if (_rs485Comm != null)
                    return _rs485Comm.Stopwatch;
                else
                    return null;
            } 
        }
        #endregion

        #region sync send command
        public Rs485CommandController(Rs485CommunicationService rs485Comm)
        {
            _rs485Comm = rs485Comm;
            _syncCommandsSem = new Semaphore(0, 1);
        }

        protected virtual void HandlePacketReceived(object sender, PacketReceivedEventArgs args)
        {
            try
            {
                // A parse failure raised as InvalidCommandPacketException goes to the catch below;
                // other exceptions leave this handler and are logged by the base class's receive
                // loop.
                Rs485Command cmd = Rs485Command.ParseCommand(args.Packet.Data, false);

                // Only a reply that IsResponseFor accepts for the request set by SendSync wakes
                // the waiting sender; the reply is stored before Release so the woken sender reads
                // it.
                if (cmd.IsResponseFor(_reqPacket))
                {
                    _rspPacket = cmd;
                    _syncCommandsSem.Release(1);                    
                }
                else
                {
                    // Unmatched packets are forwarded with this controller as sender and the
                    // original args, raw packet and port included.
                    if (PacketReceivedEvent != null)
                        PacketReceivedEvent(this, args);
                }
            }
            catch (Daldemex.WTN.Command.InvalidCommandPacketException ex)
            {
                if (InvalidCmdReceivedEvent != null)
                    InvalidCmdReceivedEvent(this, new InvalidCmdArgs(args.Packet.Data));
                // The packet is dropped after the event and the log entries; its bytes are logged
                // as hex pairs such as 01-2A-04.
                Daldemex.WTN.Utility.Log.DefaultLog.Error("Rs485Controller: Illegal/Incorrect packet is thrown away. Packet = " + BitConverter.ToString(args.Packet.Data));
                Daldemex.WTN.Utility.Log.DefaultLog.Error("Original exception: " + ex.OriginalException);
            }
        }

        public void Start()
        {
            // The handler is attached before the service starts, so every packet its receive
            // thread dispatches reaches this controller.
            _rs485Comm.PacketReceivedEvent += HandlePacketReceived;
            _rs485Comm.Start();
        }

        public void Stop()
        {
            _rs485Comm.Stop();
            _rs485Comm.PacketReceivedEvent -= HandlePacketReceived;
        }

        /// <summary>
        /// Sends the command and blocks until its reply arrives, resending after each timeout given
        /// in milliseconds. With the defaults of 5000 ms and 100 sends, it waits up to about 500 s
        /// before throwing TimeoutException. If the service is not running or stops meanwhile, the
        /// loop ends and the current reply, possibly null, is returned. A numOfResends of 0 or less
        /// returns null without sending.
        /// </summary>
        public Rs485Command SendSync(Rs485Command command, int timeout = 5 * 1000, int numOfResends = 100)
        {
            _rspPacket = null;
            // Discard a permit left by a reply that came after an earlier wait ended.
            _syncCommandsSem.WaitOne(0);
            int counter = 0;
            bool resend = true;
            while (_rs485Comm.IsRunning && (resend && (counter < numOfResends)))
            {
                // Set before Send, so that a reply arriving at once is recognised as the response.
                _reqPacket = command;
                Send(command);
                resend = false;
                // A reply that arrives after this wait has timed out still releases the semaphore;
                // the next pass then takes that permit at once and returns that reply.
                if (!_syncCommandsSem.WaitOne(timeout))
                {
                    Daldemex.WTN.Utility.Log.DefaultLog.DebugFormat("Rs485CommandController: TimeoutExcpection --> resend, cmd:" + command.Cmd.ToString());
                    counter++;
                    if (counter == numOfResends)
                    {
                        _reqPacket = null;
                        // The abandoned request is cleared before throwing so that later packets
                        // are not matched against it.
                        throw new System.TimeoutException();
                    }
                    resend = true;
                }
            }
            _reqPacket = null;
            return _rspPacket;
        }

        public void Send(Rs485Command command)
        {
            // The checksum is written into the command before its bytes are taken; the service's
            // SendData then queues them, so this returns before they are written to the port.
            command.CalculateChecksum();

            _rs485Comm.SendData(command.GetBytes());
        }
        #endregion
    }
}
