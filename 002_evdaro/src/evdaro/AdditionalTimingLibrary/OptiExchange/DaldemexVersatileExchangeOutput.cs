/*
 * Connects the exchange to a set of outgoing ports, built from the exchange's versatile-exchange
 * settings, and sends each timing event to every port. Incoming lines go through OnLineReceived: a
 * line containing "MeetSync" is first given to the exchange's XML importer, and then every line
 * goes on to the base handler. Every Send method loops over Ports in order and calls that port's
 * matching method. The ports share the one exchange reference that the constructor passes to each
 * of them.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using System.IO;
using evdaro.Common.IO;
using evdaro.Competition;
using file = evdaro.Common.IO.File;
using evdaro.Assorted;
using evdaro.Addons.Versatile;
using evdaro.Settings;
using System.Net.Sockets;
using System.Collections.Concurrent;
using evdaro.Communication;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class DaldemexVersatileExchangeOutput : MultipleCommunication<DaldemexVersatileExchangeOutputPort, DaldemexVersatileExchangeOutputPortSettings>
    {
        /// <summary>
        /// Exchange whose OptiXmlImport handles sync lines; set before the ports are initialized so
        /// both refer to the same instance.
        /// </summary>
        internal readonly OptiExchange _optiExchange;

        /// <summary>
        /// One port per entry of the exchange's versatile-exchange settings; each port gets its
        /// protocol from the exchange once the ports are built.
        /// </summary>
        public DaldemexVersatileExchangeOutput(OptiExchange optiExchange) : base(optiExchange.Settings.DaldemexVersatileExchangeProtocolOutput.Ports)
        {
            _optiExchange = optiExchange;
            Ports.ForEach(port => port.Initialize(optiExchange));
        }

        protected override void OnLineReceived(object sender, LineReceivedEventArgs e)
        {
            // This is a plain substring test, so "MeetSync" anywhere in the line counts, and the
            // whole line is passed to the importer.
            if (e.Line.Contains("MeetSync"))
            {
                ReadSyncMessage(e.Line);
            }

            // Runs for sync and non-sync lines alike, so base processing still sees sync messages
            // after they are imported.
            base.OnLineReceived(sender, e);
        }

        private void ReadSyncMessage(string line)
        {
            _optiExchange.OptiXmlImport.ProcessMeetInOneLine(line);
        }

        /// <summary>
        /// Calls the same SendHeatStart method as SendStart, so any difference between a false
        /// start and a start lies only in the HeatStart passed in.
        /// </summary>
        public void SendFalseStart(HeatStart falseStart)
        {
            Ports.ForEach(p => p.SendHeatStart(falseStart));
        }

        public void SendStart(HeatStart start)
        {
            Ports.ForEach(p => p.SendHeatStart(start));
        }

        internal void SendTimeSplit(HeatIntermediate split)
        {
            Ports.ForEach(p => p.SendHeatIntermediate(split));
        }

        public void SendFinish(HeatFinish finish)
        {
            Ports.ForEach(p => p.SendHeatFinish(finish));
        }

        public void SendWind(HeatWind wind)
        {
            Ports.ForEach(p => p.SendHeatWind(wind));
        }

        public void SendResults(OptiHeat heat)
        {
            Ports.ForEach(p => p.SendHeat(heat));
        }

        /// <summary>
        /// Per-competitor overload: each port receives the competitor together with its heat,
        /// unlike the heat-only overload above.
        /// </summary>
        public void SendResults(OptiCompetitorResults competitor, OptiHeat heat)
        {
            Ports.ForEach(p => p.SendResults(competitor, heat));
        }
    }
}
