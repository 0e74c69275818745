using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Communication;
using evdaro.Settings;
using OptiCx.Exchange.Xml;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Socket ports (usually TCP servers) that send each result list or start list as one line of
    /// OptiCX XML to every connected client.
    /// </summary>
    public class OptiXmlSockets : MultipleCommunication<Communication.Communication, CommunicationSettings>
    {
        private readonly OptiExchange optiExchange;

        public OptiXmlSockets(OptiExchange optiExchange) : base(optiExchange.Settings.OptiXmlSocket.Ports)
        {
            this.optiExchange = optiExchange;
            StartListening();
        }

        /// <summary>
        /// Opens every enabled port anew; a TCP server port listens for clients again.
        /// </summary>
        public void StartListening()
        {
            Reconnect();
        }

        /// <summary>
        /// Sends the heat with its results.
        /// </summary>
        public void SendXmlMessage(OptiHeat heat)
        {
            Send(OptiXmlExport.ConvertToExchangeHeat(heat));
        }

        /// <summary>
        /// Sends the heat with its competitors only: names, bibs and lanes, no results.
        /// </summary>
        public void ExportStartlist(OptiHeat heat)
        {
            var startlist = new ExchangeHeatResult { Name = heat.HeatName, Id = heat.Tag, HeatId = heat.Tag };
            foreach (var competitor in heat.Competitors)
            {
                var entry = new ExchangeCompetitorHeatResult();
                OptiXmlExport.ConvertToExchange(competitor, entry);
                startlist.Results.Add(entry);
            }
            Send(startlist);
        }

        private void Send(ExchangeHeatResult heat)
        {
            string xml = ToXml(heat);
            optiExchange.RaiseLogEvent(LogLevels.Information, "OptiXml socket: heat " + heat.Name + " to " + Ports.Count + " port(s)");
            Ports.ForEach(port => port.SendEncapsulated(xml));
        }

        /// <summary>
        /// The object as XML on one line, without the XML declaration.
        /// </summary>
        internal static string ToXml(object obj)
        {
            var writer = new StringWriter();
            using (var xml = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(obj.GetType()).Serialize(xml, obj);
            }
            return writer.ToString();
        }
    }

    [TypeConverter(typeof(ExpandableConverter<OptiXmlSocketSettings>))]
    public class OptiXmlSocketSettings
    {
        public bool SendResultlistOnHeatDataChanged { get; set; }

        public bool SendStartlistOnHeatChange { get; set; }

        public CommunicationSettings[] Ports { get; set; } = new CommunicationSettings[0];

        public override string ToString()
        {
            return "";
        }
    }
}
