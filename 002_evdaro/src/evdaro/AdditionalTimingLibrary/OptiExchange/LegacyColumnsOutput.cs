using System;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.AdditionalTimingLibrary.OptiExchange.Localization;
using evdaro.Assorted;
using evdaro.Communication;
using evdaro.Competition;
using evdaro.Settings;
using IDCam.Loop;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
	/// <summary>
	/// Manages the sending of race results in the format of the 1998 IDM of FSA
	/// </summary>
	public class LegacyColumnsOutput : Communication.Communication
	{
		/// <summary>
		/// The opti exchange.
		/// </summary>
		OptiExchange optiExchange;

		/// <summary>
		/// The settings.
		/// </summary>
		LegacyColumnsOutputSettings settings;

		/// <summary>
		/// Initializes a new instance of the <see cref="LegacyColumnsOutput"/> class.
		/// </summary>
		/// <param name="optiExchange">The opti exchange.</param>
		public LegacyColumnsOutput(OptiExchange optiExchange) : base(optiExchange.Settings.LegacyColumnsOutput)
		{
			this.optiExchange = optiExchange;
			settings = optiExchange.Settings.LegacyColumnsOutput;
			// Connects at construction, so the port is opened even while output is disabled.
			Connect();
		}


		/// <summary>
		/// Sends the results.
		/// </summary>
		/// <param name="heat">The heat.</param>
		public void SendResults(OptiHeat heat)
		{
			if (!Settings.Enabled)
			{
				return;
			}
			// Each header line starts with a one-letter record code; the order R, X, m, t, n, w
			// and then an empty line is the layout the receiver reads before competitor lines.
			SendEncapsulated("R" + heat.HeatName + "");
			SendEncapsulated("X" + heat.HeatName);
			SendEncapsulated("m" + heat.MeetingName);
			// The date is left empty for DateTime.MinValue and the start time for 24 hours or
			// more, so "/" alone means neither is known.
			SendEncapsulated("t" + (heat.Date > DateTime.MinValue ? heat.Date.ToString("yyyy-MM-dd") : "") + "/" + (heat.ScheduledStarttime!=null && heat.ScheduledStarttime.Hours<24? heat.ScheduledStarttime.ToString(Precision.p1_1,true,RoundingMode.Trim):""));
			SendEncapsulated("n" + heat.EventNr.ToString() + "/" + heat.Nr.ToString());
			// The wind text, e.g. "1.20 m/s", is aligned right to 13 characters; without a wind
			// value "NO WIND" is sent.
			SendEncapsulated("w" + (heat.Wind.HasValue ? (heat.Wind.Value.ToString("F2") + " " + heat.WindUnitString).Trim(13, StringExtensions.enumAlignment.Right, " ", false) : "NO WIND"));
			SendEncapsulated("");
			foreach (OptiCompetitorResults comp in heat.Competitors)
			{
				SendResults(comp,heat);
			}



		}

		/// <summary>
		/// Sends the results.
		/// </summary>
		/// <param name="comp">The comp.</param>
		/// <param name="heat">The heat.</param>
		public void SendResults(OptiCompetitorResults comp, OptiHeat heat)
		{
			if (!Settings.Enabled)
			{
				return;
			}

			string rt = comp.Disqualification;
			if (string.IsNullOrEmpty(comp.Disqualification) && comp.RuntimeDisplay != null)
			{
				if (comp.RuntimeDisplay.Value > 0 && comp.RuntimeDisplay.Hours < 24)
				{
					rt = comp.RuntimeDisplay.ToString(comp.RuntimeDisplayPrecision, false, RoundingMode.Trim);
				}
			}
			if (rt == null)
			{
				rt = "";
			}

			// Unlike the file export, the time keeps "." regardless of culture, and "---" fills
			// fixed columns the receiver expects.
			var columns = new[]{
					comp.Rank > 0 && comp.Rank<Int32.MaxValue ? comp.Rank.ToString():"",
					rt,
					comp.Bib.ToString(),
					comp.Lane.ToString(),
					comp.Lastname,
					comp.Firstname,
					comp.Club,
					comp.YearOrBirthday,
					"",// entrytime
					"---",
					"---",
					"---",
					comp.Distance.ToString(OptiExchange.en_us),
					comp.KilometerTime,
					comp.AverageSpeed,
					comp.DifferenceToWinner,
					"---",
					comp.HorseUnits,
					comp.MissingLaps.ToString(),
					"",};
			// Columns are joined with two spaces, not padded, so the fields are not aligned to
			// fixed widths.
			var line = string.Join("  ", columns);
			SendEncapsulated(line);
		}
	}
}
