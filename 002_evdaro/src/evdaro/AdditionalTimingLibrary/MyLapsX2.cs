/*
 * Adapts the X2 MyLaps reader to the additional timing module. It uses the module's own MyLapsX2
 * settings object, passes every passing to the module's passing handler, and logs connection
 * changes through OptiExchange. The settings type is a subclass with no new members, so it can
 * take the module's property grid converter.
 */
using evdaro.AdditionalTimingLibrary;
using evdaro.Communication;
using evdaro.Communication.Timing.MyLaps;
using evdaro.Settings;
using System;
using System.ComponentModel;
using evdaro.Injection;

namespace evdaro.AdditionalTimingLibrary
{
    /* class wrapper for making atl settings and MyLapsX2 settings compatible*/
    internal class MyLapsX2 : X2
    {
        private readonly AdditionalTiming _atl;
        private readonly MyLapsX2AtlSettings _settings;

        public new MyLapsX2AtlSettings Settings => _settings;

        /// <summary>
        /// The handlers are attached before Connect so that passings or state changes raised during
        /// the first connection are not lost. The connection is tried as soon as the object is
        /// built.
        /// </summary>
        public MyLapsX2(AdditionalTiming additionalTiming) : base(additionalTiming.Settings.MyLapsX2)
        {
            _atl = additionalTiming;
            _settings = _atl.Settings.MyLapsX2;

            TimingEvents.Passing += (sender, eventArgs) =>
            {
                _atl.TimingEvents_Passing(sender,eventArgs);
            };
            PortConnectionStateChanged += _Communication_PortConnectionStateChanged;
            Connect();
        }

        private void _Communication_PortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            // When no OptiExchange exists, the state change is not logged.
            _atl.OptiExchange?.RaiseLogEvent(OptiExchange.LogLevels.Information,
                $"MyLaps X2 {e.ConnectionState}" ,null);
        }

        public override void Connect()
        {
            // A disabled reader never opens its connection, even when it is created or asked to
            // connect.
            if (Settings.Enabled)
            {
                base.Connect();
            }
        }
    }

    [Serializable]
    [TypeConverter(typeof(ExpandableConverter<MyLapsX2AtlSettings>))]
    public class MyLapsX2AtlSettings : MyLapsX2Settings
    {}
}
