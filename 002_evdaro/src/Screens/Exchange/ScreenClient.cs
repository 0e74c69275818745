// Stand-in for the Screens.Exchange client of the video-wall display server (a separate product, not available): a port of evdaro.Communication, as its callers use it, whose layouts send nothing.
using System.ComponentModel;
using System.Data;

namespace Screens.Exchange
{
    public class ScreensClientSettings : evdaro.Communication.CommunicationSettings
    {
    }

    /// <summary>
    /// Client of a display server: the connection is that of its settings; the layout protocol is not known here,
    /// so every layout is empty.
    /// </summary>
    public class ScreenClient : evdaro.Communication.Communication
    {
        public ScreenClient(ISynchronizeInvoke synchronizeObject, ScreensClientSettings settings)
            : base(synchronizeObject, settings)
        {
        }

        public ScreensClientLayout LoadLayout(string path, string name = null)
        {
            return new ScreensClientLayout();
        }
    }

    /// <summary>
    /// A layout loaded on the display server; without a server its calls go nowhere.
    /// </summary>
    public class ScreensClientLayout
    {
        public void Show() { }

        public void Unload() { }

        public void BeginSetProperties(bool immediate) { }

        public void EndSetProperties() { }

        public void SetProperty(string target, string property, object value) { }

        public void CallMethod(string target, string method, params object[] parameters) { }
    }
}

namespace Screens.Exchange.Packets
{
    /// <summary>
    /// Rows for a list element of a layout; every row carries an "Identifier".
    /// </summary>
    public class ListData
    {
        public DataTable Table { get; } = new DataTable();

        public ListData()
        {
            Table.Columns.Add("Identifier", typeof(int));
        }
    }
}
