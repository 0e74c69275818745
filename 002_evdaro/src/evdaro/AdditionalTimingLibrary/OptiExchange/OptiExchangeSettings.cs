/*
 * Defines the settings tree for the exchange module, plus RecordingEventArgs, an event payload
 * with a record flag and a timeout. OptiExchangeSettings holds one child settings object for each
 * import, export, display or client channel. Property initializers and the constructor create
 * every one of them, so only the string ImportMostRecentDirectory starts null. The class is marked
 * Serializable and uses ExpandableConverter. Other classes read their own sections from it, such
 * as LegacyRaceFilesImport and the heat selection window.
 */
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Threading;
using System.Xml.Serialization;
using evdaro.Assorted;
using evdaro.Competition;
using evdaro.Settings;
using evdaro.AdditionalTimingLibrary.OptiExchange.Algeconnector;
using evdaro.AdditionalTimingLibrary.OptiExchange.DaldemexDisplay;
using System.Drawing.Design;
using evdaro.AdditionalTimingLibrary.OptiExchange.Fastline;
using evdaro.AdditionalTimingLibrary.OptiExchange.FinishLynx;
using evdaro.AdditionalTimingLibrary.OptiExchange.DaldemexVersatileExchange;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    #region Recording Event Args
    public class RecordingEventArgs : EventArgs
    {
        private bool record;
        private TimeSpan timeout;

        /// <summary>
        /// Both properties have public setters, so the values can change after construction.
        /// </summary>
        public bool Record { get { return record; } set { record = value; } }

        public TimeSpan Timeout { get { return timeout; } set { timeout = value; } }

        public RecordingEventArgs(bool record, TimeSpan timeout)
        {
            Record = record;
            Timeout = timeout;
        }
    }
    #endregion

    [Serializable]
    [TypeConverter(typeof(ExpandableConverter<global::evdaro.AdditionalTimingLibrary.OptiExchange.OptiExchangeSettings>))]
    public class OptiExchangeSettings
    {
        public bool EnableLogging { get; set; }

        public const string catEnhanced = "EnhancedSettings";

        public LegacyColumnsOutputSettings LegacyColumnsOutput { get; set; }

        public DaldemexOutputSettings DaldemexOutputPort { get; set; }

        public DaldemexDisplayOutputSettings DaldemexDisplayOutput { get; set; }

        public AthleticaFileExportSettings AthleticaFileExport { get; set; }

        public LegacyExcelTextFileExportSettings LegacyExcelTextFileExport { get; set; }

        public FinishLynxExportExportSettings FinishLynxExport { get; set; }

        public OptiXmlExportSettings OptiXmlExport { get; set; }

        public OptiXmlImportSettings OptiXmlImport { get; set; }

        /// <summary>
        /// LegacyRaceFilesImport captures this object in its constructor, so assigning a new one
        /// later does not reach an existing importer.
        /// </summary>
        public LegacyRaceFilesImportSettings LegacyRaceFilesImport { get; set; }

        public FinishLynxImportSettings FinishLynxImport { get; set; }

        /// <summary>
        /// Property initializers run before the constructor body, so these five objects exist
        /// before the assignments there.
        /// </summary>
        public DaldemexVersatileExchangeOutputSettings DaldemexVersatileExchangeProtocolOutput { get; set; } = new DaldemexVersatileExchangeOutputSettings();

        public OptiScreensClientSettings ScreensClient { get; set; } = new OptiScreensClientSettings();

        /// <summary>
        /// Browsable(false) hides it from a property grid; SelectHeatFromMeetWindow passes it to
        /// WindowPosition when it loads.
        /// </summary>
        [Browsable(false)]
        public evdaro.Settings.WindowPositionSettings SelectHeatFromMeetWindowSettings { get; set; } = new evdaro.Settings.WindowPositionSettings();

        public OptiXmlSocketSettings OptiXmlSocket { get; set; } = new OptiXmlSocketSettings();

        public HttpExchangeSettings HttpExchange { get; set; } = new HttpExchangeSettings();

        public OptiExchangeSettings()
        {
            LegacyColumnsOutput = new LegacyColumnsOutputSettings();
            DaldemexOutputPort = new DaldemexOutputSettings();
            DaldemexDisplayOutput = new DaldemexDisplayOutputSettings();
            AthleticaFileExport = new AthleticaFileExportSettings();
            LegacyExcelTextFileExport = new LegacyExcelTextFileExportSettings();
            LegacyRaceFilesImport = new LegacyRaceFilesImportSettings();
            OptiXmlExport = new OptiXmlExportSettings();
            OptiXmlImport = new OptiXmlImportSettings();
            FinishLynxExport = new FinishLynxExportExportSettings();
            FinishLynxImport = new FinishLynxImportSettings();

            // Logging is on for a fresh instance.
            EnableLogging = true;

            // These three are declared below the constructor but are created here like the others.
            NSWHarnessScoreboardOutput = new NSWHarnessScoreboardOutputSettings();
            NSWHarnessStartlistScoreboardOutput = new NSWHarnessStartlistScoreboardOutputSettings();

            Infosystem = new InfosystemSettings();
        }

        /// <summary>
        /// Not set by the constructor, so it starts null.
        /// </summary>
        public string ImportMostRecentDirectory { get; set; }

        public NSWHarnessScoreboardOutputSettings NSWHarnessScoreboardOutput { get; set; }

        public NSWHarnessStartlistScoreboardOutputSettings NSWHarnessStartlistScoreboardOutput { get; set; }

        public InfosystemSettings Infosystem { get; set; }

        /// <summary>
        /// Returns an empty string, so the object's text form is empty.
        /// </summary>
        public override string ToString()
        {
            return "";
        }
    }
}
