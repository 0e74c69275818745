using System.Collections.Generic;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Communication;
using evdaro.Settings;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Sends each heat shown or changed as one line of OptiCX XML to an information system.
    /// </summary>
    public class Infosystem : Communication.Communication
    {
        public Infosystem(OptiExchange optiExchange) : base(optiExchange.Settings.Infosystem)
        {
            // Connects as soon as the object is built.
            Connect();
        }

        public void SendData(OptiHeat heat)
        {
            // While disabled, heats are dropped, not queued.
            if (!Settings.Enabled)
            {
                return;
            }
            SendEncapsulated(OptiXmlSockets.ToXml(OptiXmlExport.ConvertToExchangeHeat(heat)));
        }
    }

    [System.ComponentModel.TypeConverter(typeof(ExpandableConverter<InfosystemSettings>))]
    public class InfosystemSettings : CommunicationSettings
    {
        /// <summary>
        /// Starts disabled, as a TCP client.
        /// </summary>
        public InfosystemSettings()
        {
            Enabled = false;
            Layer = enumLayer.TcpClient;
        }

        public override string ToString()
        {
            List<string> parts = new List<string>();
            parts.Add(Enabled ? Localization.Strings.Enabled : Localization.Strings.Disabled);
            // The connection details follow only when enabled, e.g. "<Enabled>, <base text>".
            if (Enabled)
            {
                parts.Add(base.ToString());
            }
            return string.Join(", ", parts);
        }
    }
}
