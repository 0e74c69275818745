/*
 * Settings for the screen client that OptiExchange uses, extending ScreensClientSettings with
 * layout file paths, a distance switch for the long-distance live layout, a wind threshold and
 * flags for automatic view changes. ExpandableConverter lets the object appear as one expandable
 * entry in a property editor. ToString gives a one-line summary that includes the base description
 * only while the client is enabled.
 */
using evdaro.AdditionalTimingLibrary.Localization;
using evdaro.Settings;
using Screens.Exchange;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    [TypeConverter(typeof(ExpandableConverter<OptiScreensClientSettings>))]
    public class OptiScreensClientSettings : ScreensClientSettings
    {
        private const string catLayouts = "Layouts";

        /// <summary>
        /// A value of 0 or less turns the switch off; otherwise a heat whose distance is at least
        /// this many meters uses LiveLongDistanceLayout, e.g. 5000 selects it for 5000 m and not
        /// for 3000 m.
        /// </summary>
        [Category("Layouts")]
        public int LongDistanceSwitchLiveLayoutMeters { get; set; } = 0;

        [Category("EnhancedSettings")]
        public bool UpdateResultlistWhenHeatChanges { get; set; } = false;
        [Category("EnhancedSettings")]
        public bool ShowResultlistOnSendResults { get; set; } = false;
        [Category("EnhancedSettings")]
        public bool ShowLiveLayoutOnStart { get; set; } = false;
        [Category("EnhancedSettings")]
        public bool ShowStartlistOnHeatChange { get; set; } = false;
        /// <summary>
        /// When false, ScreensClient does not connect on construction, and its Show methods skip
        /// loading any layout.
        /// </summary>
        [Category("EnhancedSettings")]
        public bool Enabled { get; set; } = true;

        [Category(catLayouts)]
        public string ResultlistLayout { get; set; } = "Opti\\Resultlist.xaml";
        [Category(catLayouts)]
        public string StartlistLayout { get; set; } = "Opti\\Startlist.xaml";
        [Category(catLayouts)]
        public string LiveLayout { get; set; } = "Opti\\Live.xaml";
        [Category(catLayouts)]
        public string LiveLongDistanceLayout { get; set; } = "Opti\\LiveLongDistance.xaml";
        [Category(catLayouts)]
        public string ClockLayout { get; set; } = "Clock.xaml";
        [Category(catLayouts)]
        public string SponsorsLayout { get; set; } = "Sponsors.xaml";

        /// <summary>
        /// Passed unchanged as the Source of the SponsorImage element when the sponsors layout is
        /// shown.
        /// </summary>
        [Category(catLayouts)]
        public string SponsorsPath { get; set; } = "";

        /// <summary>
        /// Wind at or below this value sets the within-range background, and wind above it sets the
        /// out-of-range one; with 2, a reading of 2.0 is within range and 2.1 is out.
        /// </summary>
        [Category("EnhancedSettings")]
        public decimal WindThreshold { get; set; } = 2m;

        public OptiScreensClientSettings() : base() { }

        /// <summary>
        /// A disabled client yields only the localized disabled word; an enabled one yields the
        /// enabled word, a comma and the base settings text.
        /// </summary>
        public override string ToString()
        {
            List<string> _success = new List<string>();

            _success.Add(Enabled ? Strings.Enabled :  Strings.Disabled);

            if (Enabled)
                _success.Add(base.ToString());

            return string.Join(", ", _success);
        }
    }
}
