using System;
using System.ComponentModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Settings;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Posts the results of a heat (OptiCX XML) and each heat start (HeatStart XML) to web
    /// addresses. The post runs in the background; a failure only reaches the log.
    /// </summary>
    public class HttpExchange
    {
        private readonly OptiExchange optiExchange;

        public HttpExchange(OptiExchange optiExchange)
        {
            this.optiExchange = optiExchange;
        }

        /// <summary>
        /// Settings are read on each call, so changes apply without rebuilding the object.
        /// </summary>
        private HttpExchangeSettings Settings => optiExchange.Settings.HttpExchange;

        public void OnHeatResultsAvailable(OptiHeat heat)
        {
            Post(Settings.ResultsUrl, OptiXmlSockets.ToXml(OptiXmlExport.ConvertToExchangeHeat(heat)));
        }

        public void OnHeatStart(HeatStart start)
        {
            Post(Settings.StartUrl, OptiXmlSockets.ToXml(start));
        }

        private void Post(string url, string xml)
        {
            // With posting disabled or an empty URL, nothing is posted and nothing is logged.
            if (!Settings.Enabled || string.IsNullOrEmpty(url))
            {
                return;
            }

            // The caller is not blocked. Two posts may reach the server in either order.
            Task.Run(async () =>
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        var response = await client.PostAsync(url, new StringContent(xml, Encoding.UTF8, "application/xml"));
                        // A non-success status is logged the same way as a network failure.
                        response.EnsureSuccessStatusCode();
                    }
                }
                catch (Exception exc)
                {
                    optiExchange.RaiseLogEvent(LogLevels.Exception, "HttpExchange: post to " + url + " failed: " + exc.Message, exc);
                }
            });
        }
    }

    [TypeConverter(typeof(ExpandableConverter<HttpExchangeSettings>))]
    public class HttpExchangeSettings
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// An empty address skips that kind of post.
        /// </summary>
        public string ResultsUrl { get; set; } = "";

        public string StartUrl { get; set; } = "";

        public override string ToString()
        {
            return Enabled ? Localization.Strings.Enabled : Localization.Strings.Disabled;
        }
    }
}
