/*
 * Fans display calls out to every configured port. The constructor passes the port settings array
 * from the exchange settings to the base, then gives each port a back-reference, which starts that
 * port's sending loop. Results and intermediates are forwarded to every port, and each port
 * decides what to keep. Mode and shift mode are written straight into each port's settings object,
 * which the port loop reads on every pass.
 */
using evdaro.Display;
using evdaro.Settings;
using evdaro.Competition;
using evdaro.Communication;
using evdaro.Communication.Wpf;
using evdaro.Assorted;
using Lp = evdaro.AdditionalTimingLibrary.Localization.Strings;
using System.ComponentModel;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class DaldemexDisplayOutput : MultipleCommunication<DaldemexDisplayOutputPort, DaldemexDisplayOutputPortSettings>
    {
        #region Variables
        /// <summary>
        /// Each port loop reads the heat runtime mode, the current heat and the finish data from
        /// this object on every pass.
        /// </summary>
        internal OptiExchange _optiExchange;
        #endregion

        #region Constructor / Destructor
        public DaldemexDisplayOutput(OptiExchange optiExchange) : base(optiExchange.Settings.DaldemexDisplayOutput.Ports)
        {
            _optiExchange = optiExchange;
            // Initialize stores this object and starts the port's loop, which reads _optiExchange
            // through it, so _optiExchange has to be assigned first.
            Ports.ForEach((port) => port.Initialize(this));
        }
        #endregion

        #region Methods

        #region Public
        public void ShowResult(OptiCompetitorResults competitor, OptiHeat heat)
        {
            // A port keeps the competitor only if it is ranked first and has a positive display
            // runtime.
            Ports.ForEach((port) => port.CheckResult(competitor, heat));
        }

        public void SetMode(DisplayOutputModes displayMode)
        {
            // There is no locking here; a running port loop uses the new mode on its next pass.
            Ports.ForEach((port) => port._portSettings.Mode = displayMode);
        }

        public void SetShiftMode(DisplayDaytimeShiftModes shiftMode)
        {
            Ports.ForEach((port) => port._portSettings.ShiftMode = shiftMode);
        }
        #endregion

        #region Internal
        internal void ShowIntermediate(HeatIntermediate intermediate)
        {
            Ports.ForEach((port) => port.ShowIntermediate(intermediate));
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Contains the settings of a <see cref="DaldemexDisplayOutput"/>.
    /// </summary>
    [TypeConverter(typeof(ExpandableConverter<DaldemexDisplayOutputSettings>))]
    public class DaldemexDisplayOutputSettings
    {
        #region Properties
        /// <summary>
        /// Gets or sets the settings of the ports associated with this display output.
        /// </summary>
        [LocalizedCategory("EnhancedSettings")]
        public DaldemexDisplayOutputPortSettings[] Ports { get; set; } = new DaldemexDisplayOutputPortSettings[0];
        #endregion
    }
}
