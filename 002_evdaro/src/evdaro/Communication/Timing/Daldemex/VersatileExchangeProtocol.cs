/*
 * Builds XML fragments for the exchange protocol and sends XML elements over a port. Every
 * fragment starts from GetDefaultFragment, which stamps it with the application name, the version
 * and the current local time. GetChannelFragment adds the channel data and returns indented XML
 * text. The helper's Send extensions write an element as unformatted XML through SendEncapsulated,
 * but only when the port is non-null and open.
 */
using System;
using evdaro.Competition;
using System.Xml.Linq;

namespace evdaro.Communication.Timing.Daldemex
{
    public class VersatileExchangeProtocol
    {
        string application = "";
        string version = "V2.2.2";

        public VersatileExchangeProtocol()
        {
            application = "";
            version = "V2.2.2";
        }
        /// <summary>
        /// Whatever values are passed here replace the defaults, including null or empty ones.
        /// </summary>
        public VersatileExchangeProtocol(string application, string version)
        {
            this.application = "";
            this.version = "V2.2.2";

            this.application = application;
            this.version = version;
        }

        public string GetChannelFragment(string channel, Time time, string bib = null, Time runtime = null)
        {
            var element = GetDefaultFragment("channel");
            element.Add(new XAttribute("channel", channel));
            // The Time object is stored as its string form in the attribute.
            element.Add(new XAttribute("Time", time));
            if (!string.IsNullOrEmpty(bib))
            {
                element.Add(new XAttribute("bib", bib));
            }
            // A runtime is written only when it is present and positive. A null or zero runtime
            // omits the attribute.
            if (runtime != null && runtime.Value > 0)
            {
                element.Add(new XAttribute("runtime", runtime));
            }
            // The returned text uses default XElement formatting, which is indented, unlike what
            // Send writes.
            return element.ToString();
        }

        public System.Xml.Linq.XElement GetDefaultFragment(string name)
        {
            // The "mi" attribute is a 14-digit local timestamp running from year to seconds, taken
            // at the moment the fragment is built.
            return new XElement(name,
                new XAttribute("Application", application),
                new XAttribute("version", version),
                new XAttribute("mi", DateTime.Now.ToString("yyyyMMddHHmmss")));
        }
    }
    public static class VersatileExchangeProtocolHelper
    {
        /// <summary>
        /// This overload only reverses the argument order, so both port.Send(element) and
        /// element.Send(port) work.
        /// </summary>
        public static void Send(this Communication port, System.Xml.Linq.XElement element)
        { Send(element, port); }
        public static void Send(this System.Xml.Linq.XElement element, Communication port)
        {
            if (port != null)
            {
                // Elements sent while the port is closed or null are dropped silently.
                if (port.ConnectionState == RbCommunicationStates.Open)
                {
                    // DisableFormatting writes the element on one line, without indentation
                    // whitespace.
                    var str = element.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                    port.SendEncapsulated(str);
                }
            }
        }
    }
}
