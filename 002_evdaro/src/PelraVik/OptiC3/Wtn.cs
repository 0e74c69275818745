using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Daldemex.WTN.Rs485;
using Daldemex.WTN.Slip;
using evdaro.Assorted;
using evdaro.Communication;

namespace PelraVik.OptiC3
{
    public class Wtn : INotifyPropertyChanged
    {
        private OptiC3 m_optiC3;
        private Timing m_timing;
        private string m_basicStateInfo;
        internal bool m_inRs485Mode = false;
        public event EventHandler<WtnSendingCommandEventArgs> SendingCommandChanged;
        public bool IsSending = false;

        public string BasicStateInfo
        {
            get
            {
                return m_basicStateInfo;
            }

            set
            {
                m_basicStateInfo = value;
                OnPropertyChanged("BasicStateInfo");
            }
        }


        private List<Rs485Command> commandqueueWithAwnswer = new List<Rs485Command>();

        public Wtn(OptiC3 optiC3, Timing timing)
        {
            m_optiC3 = optiC3;
            m_timing = m_optiC3.Timing ?? timing;
            timing.BytesReceived += Timing_BytesReceived;
        }

        private void Timing_BytesReceived(object sender, BytesReceivedEventArgs e)
        {
            if (m_inRs485Mode)
            {
                Rs485Command repsonsecommand = null;
                try
                {
                    byte[] unslipped = DaldemexSLIPer.Unslip(e.Bytes, e.Bytes.Length);
                    repsonsecommand = Rs485Command.ParseCommand(unslipped, false);
                }
                catch (Exception)
                {
                    return;
                }

                if (repsonsecommand is BasicStateCommand)
                {
                    var statecmd = (BasicStateCommand)repsonsecommand;
                    BasicStateInfo = string.Format("WTN{0} (T:{1} B:{2} LQI:{3}/100 Rssi:{4})", statecmd.NumberOfConnectedWTNs, statecmd.NumberOfWTNsInTeam, statecmd.NumberOfWTNsInOtherTeams, statecmd.Lqi, statecmd.Rssi);
#if DEBUG
                    Logic.Log(string.Format("BasicState: (WTNConnected: {0}, TeamWTN: {1}, OtherWTN: {2}, LQI: {3}/100, RFPower: {4}, Channel: {5}, Rssi: {6}, Team: {7}, Version: {8}.{9})", statecmd.NumberOfConnectedWTNs, statecmd.NumberOfWTNsInTeam, statecmd.NumberOfWTNsInOtherTeams, statecmd.Lqi, statecmd.RFPower, statecmd.RadioChannel, statecmd.Rssi, statecmd.Team, statecmd.MajorVersion, statecmd.MinorVersion));
#endif
                }

                var cmd = commandqueueWithAwnswer.FirstOrDefault(xx => repsonsecommand.IsResponseFor(xx));
                if (cmd != null)
                {
                    commandqueueWithAwnswer.Remove(cmd);
                }
#if DEBUG
                Logic.Log("WTN:" + repsonsecommand);
#endif
            }
        }

        public async Task Initialize()
        {
            SwitchPower();

            if (m_optiC3.Settings.WtnPoweredOn)
            {
                await SendEnterRs485Mode();

                await SetTeam();

                await SetChannel();

                await SetPower();

                System.Threading.Thread.Sleep(1000);

                await SetEdgeMode();

                await SetDelaytimes();

                await SetTriggerList();

                await SendPropagateSettings();

                await SendRequestBasicState();

                await SendLeaveRs485Mode();
            }
        }

        public void SwitchPower()
        {
            if (m_optiC3.Settings.WtnPoweredOn)
            {
                m_optiC3.Timing.SendEncapsulated("SYS V PSWTN ON");
                m_optiC3.Timing.SendEncapsulated("SYS OPTOUT 0");
                Thread.Sleep(1500);
            }
            else
            {
                m_optiC3.Timing.SendEncapsulated("SYS V PSWTN OFF");
                m_optiC3.Timing.SendEncapsulated("SYS OPTOUT 0");
            }
        }

        /// <summary>
        /// True while the timer module's line is switched to the radio (RS485 mode); text commands are then dropped.
        /// </summary>
        public bool IsPersistentConnectionInitializing => m_inRs485Mode;

        /// <summary>
        /// The basic state answer carries the radio's firmware version, link quality and signal strength (BasicStateInfo).
        /// </summary>
        public Task ReceiveFirmwareVersion() => SendRequestBasicState();

        public Task ReceiveSignalQuaity() => SendRequestBasicState();

        public Task ReadStatus() => SendRequestBasicState();

        /// <summary>
        /// The supply voltage comes with the timer module's status (ST1, answered by an ITA line), sent once the radio
        /// has left RS485 mode, as text commands are dropped before.
        /// </summary>
        public Task ReceiveBattery() => Task.Run(() => { while (m_inRs485Mode) Thread.Sleep(100); m_timing.RequestStatusInfo(); });

        internal async Task SendEnterRs485Mode()
        {
            await Task.Factory.StartNew(() =>
            {
                m_optiC3.Timing.SendEncapsulated("SYS OPTOUT 2");
                m_inRs485Mode = true;
                System.Threading.Thread.Sleep(1500);
            });
        }

        internal async Task SendLeaveRs485Mode()
        {
            await Task.Factory.StartNew(async () =>
            {
                OptiLeaveRs485ModeCommand st = new OptiLeaveRs485ModeCommand(2);
                await SendCommand(st, false);
                m_inRs485Mode = false;
            }).Unwrap();
        }

        private async Task SendCommand(Rs485Command command, bool waitForAcknowledge = true)
        {
            try
            {
                SendingCommand(true);
                await Task.Factory.StartNew(async () =>
                {
                    if (!(command is OptiLeaveRs485ModeCommand))
                    {
                        command.SetAcknowledged(true);
                        commandqueueWithAwnswer.Add(command);
                    }
                    command.CalculateChecksum();
#if DEBUG
                    Logic.Log("SEND-WTN:" + command);
#endif

                    byte[] output = DaldemexSLIPer.Slip(command.GetBytes());
                    var inRs485Mode = this.m_inRs485Mode;
                    if (!inRs485Mode && waitForAcknowledge)
                    {
                        await SendEnterRs485Mode();
                    }
                    m_optiC3.Timing.SendBytes(output, null);
                    System.Threading.Thread.Sleep(1000);

                    if (!inRs485Mode && waitForAcknowledge)
                    {
                        await SendLeaveRs485Mode();
                    }
                }).Unwrap();

                SendingCommand(false);
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        public void SendingCommand(bool isSending)
        {
            IsSending = isSending;
            Events.OnEvent(SendingCommandChanged, this, new WtnSendingCommandEventArgs() { IsSending = isSending });
        }

        async public Task SetTeam()
        {
            Rs485Command c = new SetTeamCommand((byte[])null);
            ((SetTeamCommand)c).Team = m_optiC3.Settings.WtnTeam;
            await SendCommand(c);
        }

        internal async Task SetChannel()
        {
            Rs485Command c = new SetRadioChannelCommand((byte[])null);
            ((SetRadioChannelCommand)c).Value = m_optiC3.Settings.WtnChannel;
            await SendCommand(c);
        }

        internal async Task SetDelaytimes()
        {
            await SetDelaytimes(1, 100, true);
            await SetDelaytimes(1, 100, false);
        }

        private async Task SetDelaytimes(byte timingChannel, int delay, bool isFallingEdge)
        {
            Rs485Command command = new ChannelDelayTimeCommand((byte[])null)
            {
                TimingChannel = timingChannel,
                Delay = delay,
                IsFallingEdge = isFallingEdge
            };
            await SendCommand(command, true);
        }

        public async Task SetPower()
        {
            Rs485Command c = new RFPowerCommand((byte[])null);
            ((RFPowerCommand)c).Power = m_optiC3.Settings.WtnPower;
            await SendCommand(c);
        }

        internal async Task SetEdgeMode()
        {
            var cmd = new EdgeModeCommand((byte[])null);
            cmd.EdgeMode = m_optiC3.Settings.WtnEdgeMode;
            await SendCommand(cmd);
        }

        internal async Task SendPropagateSettings()
        {
            var cmd = new PropagateSettingsCommand((byte[])null);
            await SendCommand(cmd);
        }

        internal async Task SendRequestBasicState()
        {
            var cmd = new RequestBasicStateCommand((byte[])null);
            await SendCommand(cmd);
        }

        internal async Task SetTriggerList()
        {
            var cmd = new PrintTriggersOnChannelDataCommand((byte[])null);
            cmd.ChannelMask = 0xFF;
            await SendCommand(cmd);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var x = PropertyChanged;
            if (x != null)
            {
                x(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
