/*
 * Sends heat and result data as XML fragments of the versatile exchange protocol over a
 * communication port. The constructor connects at once, but the protocol object that supplies each
 * default fragment exists only after Initialize, so Initialize must run before any Send method.
 * Each Send method takes a default fragment for its message kind and adds heat identifiers through
 * one of the AddHeatData overloads. It then adds attributes only for values that are set and
 * meaningful, and hands the fragment to VersatileExchangeProtocolHelper.Send. AddCompetitor and
 * AddMiniCompetitor build the competitor attributes for both single results and whole heats.
 */
using System.Windows.Forms;
using evdaro.Assorted;
using evdaro.Communication;
using evdaro.Communication.Timing.Daldemex;
using evdaro.Competition;
using evdaro.Settings;
using System;
using System.ComponentModel;
using System.Xml.Linq;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class DaldemexVersatileExchangeOutputPort : Communication.Communication
    {
        /// <summary>
        /// Null until Initialize runs, and every Send method dereferences it.
        /// </summary>
        private VersatileExchangeProtocol protocol;
        private OptiExchange _optiExchange;

        public DaldemexVersatileExchangeOutputPort(ISynchronizeInvoke synchronizeObject, DaldemexVersatileExchangeOutputPortSettings settings)
            : base(synchronizeObject, settings)
        {
            Connect();
        }

        /// <summary>
        /// Builds the protocol from the Opti version of the exchange connection, turned into a
        /// string, and the static management-system description. It also keeps the exchange.
        /// </summary>
        public void Initialize(OptiExchange optiExchange)
        {
            _optiExchange = optiExchange;
            string version = optiExchange.additionalTiming.OptiExchangeConnection.OptiVersion.ToString();

            protocol = new VersatileExchangeProtocol(version, OptiExchange.StaticCompetitionManagementSystemDescription);
        }

        /// <summary>
        /// Of the senders here, only this one checks Settings.Enabled, and a null competitor sends
        /// nothing. Heat identifiers go into the fragment first and competitor attributes second,
        /// and the whole fragment is sent as one message.
        /// </summary>
        public void SendResults(OptiCompetitorResults comp, OptiHeat heat)
        {
            if (!Settings.Enabled) return;

            if (comp != null)
            {
                // READER_RESULT selects the result fragment; the other senders call the same
                // method with their own element names.
                XElement resultFragment = protocol.GetDefaultFragment(VersatileExchangeProtocol.READER_RESULT);

                AddHeatData(resultFragment, heat);

                AddCompetitor(comp, resultFragment);

                VersatileExchangeProtocolHelper.Send(resultFragment, this);
            }
        }

        /// <summary>
        /// Writes the bib unconditionally, then the name and club attributes, then each result
        /// attribute only when it carries a value. Rank must lie between 1 and int.MaxValue - 1,
        /// and finish time, lane and distance must be positive. Both runtimes must be positive and
        /// under 24 hours, so a runtime of 25 hours is left out rather than written. State is
        /// written only when it differs from OK, so a missing state attribute means OK.
        /// </summary>
        private static void AddCompetitor(OptiCompetitorResults comp, XElement result)
        {
            result.Add(new XAttribute(VersatileExchangeProtocol.BIB, comp.Bib));

            AddMiniCompetitor(comp, result);

            if (comp.Rank > 0 && comp.Rank < int.MaxValue)
                result.Add(new XAttribute(VersatileExchangeProtocol.RESULT_RANK, comp.Rank));
            if (comp.Finishtime?.Value > 0)
                result.Add(new XAttribute(VersatileExchangeProtocol.RESULT_FINISH_TIME, comp.Finishtime));
            if (comp.Lane > 0)
                result.Add(new XAttribute(VersatileExchangeProtocol.RESULT_LANE, comp.Lane));
            if (!string.IsNullOrEmpty(comp.Disqualification))
                result.Add(new XAttribute(VersatileExchangeProtocol.RESULT_DISQUALIFICATION, comp.Disqualification));
            // The display runtime keeps the competitor's own precision, while the internal runtime
            // below is always written at 1/10000; both use RoundingMode.Trim.
            if (comp.RuntimeDisplay is { Value: > 0 } && comp.RuntimeDisplay.TotalHours < 24)
                result.Add(new XAttribute(VersatileExchangeProtocol.RESULT_RUNTIME_DISPLAY, comp.RuntimeDisplay.ToString(comp.RuntimeDisplayPrecision, false, RoundingMode.Trim)));
            if (comp.RuntimeInternal is { Value: > 0 } && comp.RuntimeInternal.TotalHours < 24)
                result.Add(new XAttribute(VersatileExchangeProtocol.RESULT_RUNTIME_INTERNAL, comp.RuntimeInternal.ToString(Precision.p1_10000, false, RoundingMode.Trim)));
            // The en_US culture writes a point as the decimal separator whatever the machine's
            // culture, e.g. 100.5 is written as "100.5".
            if (comp.Distance > 0m)
                result.Add(new XAttribute(VersatileExchangeProtocol.RESULT_DISTANCE, comp.Distance.ToString(OptiExchange.en_US)));
            if (!string.IsNullOrEmpty(comp.DifferenceToWinner))
                result.Add(new XAttribute(VersatileExchangeProtocol.RESULT_DIFFERENCE_TO_WINNER, comp.DifferenceToWinner));
            if (!string.IsNullOrEmpty(comp.DifferenceToPrevious))
                result.Add(new XAttribute(VersatileExchangeProtocol.RESULT_DIFFERENCE_TO_PREVIOUS, comp.DifferenceToPrevious));
            if (!string.IsNullOrEmpty(comp.Reserved4))
                result.Add(new XAttribute(VersatileExchangeProtocol.RESULT_RESERVED_4, comp.Reserved4));
            if (comp.State != Exchange.States.OK)
                result.Add(new XAttribute(VersatileExchangeProtocol.RESULT_STATE, comp.State.ToString()));
        }

        /// <summary>
        /// Each text field is written only when it is non-empty, so a receiver sees no attribute
        /// rather than an empty one.
        /// </summary>
        private static void AddMiniCompetitor(OptiCompetitorResults comp, XElement result)
        {
            if (!string.IsNullOrEmpty(comp.Class))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_CLASS, comp.Class));
            if (!string.IsNullOrEmpty(comp.Lastname))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_LAST_NAME, comp.Lastname));
            if (!string.IsNullOrEmpty(comp.Firstname))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_FIRST_NAME, comp.Firstname));
            if (!string.IsNullOrEmpty(comp.Nation))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_NATION, comp.Nation));
            if (!string.IsNullOrEmpty(comp.Club))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_CLUB, comp.Club));
            if (!string.IsNullOrEmpty(comp.Team))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_TEAM, comp.Team));
            if (!string.IsNullOrEmpty(comp.YearOrBirthday))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_YEAR_BIRTHDAY, comp.YearOrBirthday));
            if (!string.IsNullOrEmpty(comp.Gender))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_GENDER, comp.Gender));
            if (!string.IsNullOrEmpty(comp.City))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_CITY, comp.City));
            if (!string.IsNullOrEmpty(comp.Code))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_CODE, comp.Code));
            if (!string.IsNullOrEmpty(comp.HorseDriver))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_HORSE_DRIVER, comp.HorseDriver));
            if (!string.IsNullOrEmpty(comp.HorseOwner))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_HORSE_OWNER, comp.HorseOwner));
            if (!string.IsNullOrEmpty(comp.Horse))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_HORSE, comp.Horse));
            if (!string.IsNullOrEmpty(comp.HorseUnits))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_HORSE_UNITS, comp.HorseUnits));
            if (!string.IsNullOrEmpty(comp.Reserved1))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_RESERVED_1, comp.Reserved1));
            if (!string.IsNullOrEmpty(comp.Reserved2))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_RESERVED_2, comp.Reserved2));
            if (!string.IsNullOrEmpty(comp.Reserved3))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_RESERVED_3, comp.Reserved3));
            if (!string.IsNullOrEmpty(comp.Reserved5))
                result.Add(new XAttribute(VersatileExchangeProtocol.MINI_COMPETITOR_RESERVED_5, comp.Reserved5));
        }

        /// <summary>
        /// Sends a whole heat as one fragment: heat identifiers, positive start, finish and runtime
        /// values, the full name, wind and distance. It then adds one child element per competitor,
        /// carrying the same attributes as a single result. No Enabled check is made here.
        /// </summary>
        internal void SendHeat(OptiHeat heat)
        {
            XElement heatFragment = protocol.GetDefaultFragment(HeatProtocol.HEAT);

            AddHeatData(heatFragment, heat);

            if (heat.Starttime != null)
                if (heat.Starttime.Value > 0)
                    heatFragment.Add(new XAttribute(HeatProtocol.HEAT_START_TIME, heat.Starttime));
            if (heat.Finishtime != null && heat.Finishtime.Value > 0)
                heatFragment.Add(new XAttribute(HeatProtocol.HEAT_FINISH_TIME, heat.Finishtime));
            if (heat.Runtime != null && heat.Runtime.Value > 0)
                heatFragment.Add(new XAttribute(HeatProtocol.HEAT_RUNTIME, heat.Runtime));
            if (!string.IsNullOrEmpty(heat.FullName))
                heatFragment.Add(new XAttribute(HeatProtocol.HEAT_FULL_NAME, heat.FullName));
            // Wind is written with two decimals and a point, e.g. 1.5 becomes "1.50". Here the
            // unit is written only together with a wind value.
            if (heat.Wind != null)
            {
                heatFragment.Add(new XAttribute(HeatProtocol.HEAT_WIND, heat.Wind.Value.ToString("0.00", OptiExchange.en_US)));
                heatFragment.Add(new XAttribute(HeatProtocol.HEAT_WIND_UNIT, heat.WindUnit.ToString()));
            }
            // DistanceMeters is nullable, and null or a value of zero or below adds nothing.
            if (heat.DistanceMeters != null)
                if (heat.DistanceMeters > 0)
                    heatFragment.Add(new XAttribute(HeatProtocol.HEAT_DISTANCE, heat.DistanceMeters.Value.ToString(OptiExchange.en_US)));

            foreach (OptiCompetitorResults comp in heat.Competitors)
            {
                XElement comp_xml = new XElement(VersatileExchangeProtocol.MINI_COMPETITOR);
                AddCompetitor(comp, comp_xml);
                heatFragment.Add(comp_xml);
            }

            VersatileExchangeProtocolHelper.Send(heatFragment, this);
        }

        /// <summary>
        /// Start message: heat identifiers, plus the time of day when it is positive.
        /// </summary>
        internal void SendHeatStart(HeatStart heatStart)
        {
            XElement heatStartFragment = protocol.GetDefaultFragment(HeatProtocol.HEAT_START);

            AddHeatData(heatStartFragment, heatStart);

            if (heatStart.TimeOfDay?.Value > 0)
                heatStartFragment.Add(new XAttribute(HeatProtocol.HEAT_START_TIMEOFDAY, heatStart.TimeOfDay));

            VersatileExchangeProtocolHelper.Send(heatStartFragment, this);
        }

        /// <summary>
        /// Uses the official-start element and also marks it with the official-start attribute set
        /// to true, which XAttribute writes as "true".
        /// </summary>
        internal void SendHeatStartOrOfficialStart(HeatStart heatStart)
        {
            XElement heatStartOfficialFragment = protocol.GetDefaultFragment(HeatProtocol.HEAT_START_OFFICIAL);

            AddHeatData(heatStartOfficialFragment, heatStart);

            heatStartOfficialFragment.Add(new XAttribute(HeatProtocol.HEAT_START_OFFICIAL, true));

            if (heatStart.TimeOfDay?.Value > 0)
                heatStartOfficialFragment.Add(new XAttribute(HeatProtocol.HEAT_START_TIMEOFDAY, heatStart.TimeOfDay));

            VersatileExchangeProtocolHelper.Send(heatStartOfficialFragment, this);
        }

        /// <summary>
        /// Intermediate message; time of day and runtime are each added only when positive.
        /// </summary>
        internal void SendHeatIntermediate(HeatIntermediate intermediate)
        {
            XElement heatIntermediateFragment = protocol.GetDefaultFragment(HeatProtocol.HEAT_INTERMEDIATE);

            AddHeatData(heatIntermediateFragment, intermediate);

            if (intermediate.TimeOfDay?.Value > 0)
                heatIntermediateFragment.Add(new XAttribute(HeatProtocol.HEAT_INTERMEDIATE_TIMEOFDAY, intermediate.TimeOfDay));
            if (intermediate.Runtime?.Value > 0)
                heatIntermediateFragment.Add(new XAttribute(HeatProtocol.HEAT_INTERMEDIATE_RUNTIME, intermediate.Runtime));

            VersatileExchangeProtocolHelper.Send(heatIntermediateFragment, this);
        }

        /// <summary>
        /// The finish goes out as the unofficial-finish element; time of day and runtime are each
        /// added only when positive.
        /// </summary>
        internal void SendHeatFinish(HeatFinish finish)
        {
            XElement heatFinishFragment = protocol.GetDefaultFragment(HeatProtocol.HEAT_FINISH_UNOFFICIAL);

            AddHeatData(heatFinishFragment, finish);

            if (finish.TimeOfDay?.Value > 0)
                heatFinishFragment.Add(new XAttribute(HeatProtocol.HEAT_FINISH_TIMEOFDAY, finish.TimeOfDay));
            if (finish.Runtime?.Value > 0)
                heatFinishFragment.Add(new XAttribute(HeatProtocol.HEAT_FINISH_RUNTIME, finish.Runtime));

            VersatileExchangeProtocolHelper.Send(heatFinishFragment, this);
        }

        /// <summary>
        /// The wind value is optional but the unit is always written, unlike in SendHeat, where the
        /// unit appears only with a value.
        /// </summary>
        internal void SendHeatWind(HeatWind wind)
        {
            XElement heatWindFragment = protocol.GetDefaultFragment(HeatProtocol.HEAT_WIND);

            AddHeatData(heatWindFragment, wind);

            if (wind.Wind.HasValue)
                heatWindFragment.Add(new XAttribute(HeatProtocol.HEAT_WIND_VALUE, wind.Wind.Value));

            heatWindFragment.Add(new XAttribute(HeatProtocol.HEAT_WIND_UNIT, wind.WindUnit));

            VersatileExchangeProtocolHelper.Send(heatWindFragment, this);
        }

        /// <summary>
        /// For result and heat fragments, the tag goes into both the heat-tag and the reader-result
        /// heat-tag attributes, and the session and event tags use the reader-result names. Empty
        /// tags add nothing.
        /// </summary>
        private void AddHeatData(XElement xml, OptiHeat heat)
        {
            if (!heat.Tag.IsNullOrEmpty())
            {
                xml.Add(new XAttribute(HeatProtocol.HEAT_TAG, heat.Tag));
                xml.Add(new XAttribute(VersatileExchangeProtocol.READER_RESULT_HEATTAG, heat.Tag));
            }

            if (!heat.SessionTag.IsNullOrEmpty())
                xml.Add(new XAttribute(VersatileExchangeProtocol.READER_RESULT_SESSIONTAG, heat.SessionTag));

            if (!heat.EventTag.IsNullOrEmpty())
                xml.Add(new XAttribute(VersatileExchangeProtocol.READER_RESULT_EVENTTAG, heat.EventTag));
        }

        /// <summary>
        /// Start, intermediate, finish and wind messages use the heat protocol names instead,
        /// writing the same tag value under both the tag and the tag-without-prefix attribute.
        /// </summary>
        private void AddHeatData(XElement xml, HeatLive heat)
        {
            if (!heat.Tag.IsNullOrEmpty())
            {
                xml.Add(new XAttribute(HeatProtocol.HEAT_TAG, heat.Tag));
                xml.Add(new XAttribute(HeatProtocol.HEAT_TAG_WITHOUT_PREFIX, heat.Tag));
            }
            
            if (!heat.SessionTag.IsNullOrEmpty())
                xml.Add(new XAttribute(HeatProtocol.HEAT_SESSION_TAG, heat.SessionTag));

            if (!heat.EventTag.IsNullOrEmpty())
                xml.Add(new XAttribute(HeatProtocol.HEAT_EVENT_TAG, heat.EventTag));
        }
    }
}
