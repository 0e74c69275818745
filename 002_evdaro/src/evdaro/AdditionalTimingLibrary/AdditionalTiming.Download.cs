/*
 * Fetches the dongle data for the configured OptiC version on a worker task, writes it over the
 * local dongle data file and rebuilds the dongle manager from it. The outcome, success or the
 * caught exception, is reported through DownloadStatusChanged.
 */
using evdaro.Assorted;
using evdaro.AdditionalTimingLibrary.OptiExchange;
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace evdaro.AdditionalTimingLibrary
{
    public partial class AdditionalTiming
    {
        /// <summary>
        ///     Downloads the newest dongle data in the background.
        /// </summary>
        public void DownloadNewestDongleFromInternet()
        {
            OptiExchange.RaiseLogEvent(LogLevels.Error, "Downloading newest dongle info... please check message box", null);
            try
            {
                // StartNew returns at once. Faults inside DownloadDongle are caught there and
                // never reach the catch below, which covers only a failure to schedule the task.
                Task.Factory.StartNew(DownloadDongle);
            }
            catch (Exception exception)
            {
                Events.OnEvent(DownloadStatusChanged, this, new DownloadEventArgs() { Succeeded = false, Exception = exception }, _synchronizeInvoke);
            }
        }
        public event EventHandler<DownloadEventArgs> DownloadStatusChanged;

        private void DownloadDongle()
        {
            try
            {
                string path = "";
                // The remote file name follows OptiVersion: OptiC2 fetches optic.xml and OptiC3
                // fetches optic3.xml. Any other value throws, and that ends up as a failed
                // DownloadStatusChanged.
                switch (OptiVersion)
                {
                    case OptiCVersions.OptiC2:
                        path = "optic.xml";
                        break;
                    case OptiCVersions.OptiC3:
                        path = "optic3.xml";
                        break;
                    default:
                        throw new NotSupportedException();
                }

                var sourceData = new Uri("https://dongle-data.example/OptiC/DongleData/" + path);
                var client = new WebClient();
                var result = client.DownloadString(sourceData);
                // Overwrites the file at the path set by InitOptiCVariable, which the constructor
                // has already run. The call on the next line then builds a new DongleManager from
                // the fresh content and keeps the AdditionalDongles list.
                File.WriteAllText(_optiCInstallationDir, result);
                InitOptiCVariable();
                Events.OnEvent(DownloadStatusChanged, this, new DownloadEventArgs() { Succeeded = true, Exception = null }, _synchronizeInvoke);
            }
            catch (Exception exception)
            {
                Events.OnEvent(DownloadStatusChanged, this, new DownloadEventArgs() { Succeeded = false, Exception = exception }, _synchronizeInvoke);
            }
        }
        
    }
}
