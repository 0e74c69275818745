using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.AdditionalTimingLibrary.OptiExchange.Localization;
using evdaro.Assorted;
using evdaro.Competition;
using IDCam.Loop;
using Microsoft.Win32;
using NDILib.DTO;
namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
	/// <summary>
	/// Manages the manual export of race results in the format of the 1998 IDM as txt file
	/// </summary>
	public class LegacyExcelTextFileExport
	{
		/// <summary>
		/// The opti exchange.
		/// </summary>
		OptiExchange optiExchange;

		/// <summary>
		/// The settings.
		/// </summary>
		LegacyExcelTextFileExportSettings settings;

		/// <summary>
		/// Initializes a new instance of the <see cref="LegacyExcelTextFileExport"/> class.
		/// </summary>
		/// <param name="optiExchange">The opti exchange.</param>
		public LegacyExcelTextFileExport(OptiExchange optiExchange)
		{
			this.optiExchange = optiExchange;
			settings = optiExchange.Settings.LegacyExcelTextFileExport;
		}


		/// <summary>
		/// Exports the results.
		/// </summary>
		/// <param name="heat">The heat.</param>
		public void ExportResults(OptiHeat heat)
		{
			// When export is disabled no dialog is shown and the call does nothing.
			if (!settings.Enabled)
			{
				return;
			}

			var dialog = new SaveFileDialog();

			dialog.Title = Strings.Exporting_Results;
			dialog.Filter = Strings.ExportResultsFilter;
			dialog.FileName = heat.HeatName + ".txt";
			// GetDirectory guards the remembered directory before it is used as the dialog's
			// start folder.
			dialog.InitialDirectory = FinishLynxExport.GetDirectory(settings.MostRecentDirectory);
			var result = dialog.ShowDialog();

			if (result == true)
			{
				DoExport(heat, dialog.FileName);
				// The directory is stored as soon as the user confirms, before the background
				// write has finished or possibly failed.
				settings.MostRecentDirectory = Path.GetDirectoryName(dialog.FileName);

			}
		}

		/// <summary>
		/// Started as async method, problematical if it stays longer open
		/// </summary>
		/// <param name="heat"></param>
		/// <param name="filename"></param>
		void DoExport(OptiHeat heat, string filename)
		{
			// The write runs on a pool thread and the method returns at once; errors are only
			// reported through the log event, never to the caller.
			Task.Run(() =>
			{
				try
				{
					// Overwrites any existing file; ISO-8859-15 keeps the output in a single-byte
					// encoding.
					using (var sw = new StreamWriter(filename, false, System.Text.Encoding.GetEncoding("ISO-8859-15")))
					{
						foreach (var comp in heat.Competitors)
						{
							OutputComp(comp, sw);
						}
					}
				}
				catch (Exception exe)
				{
					optiExchange.RaiseLogEvent(LogLevels.Exception, $"{Strings.FileIsInUse}: {exe.Message}", exe);
				}
			});
		}

		/// <summary>
		/// Outputs the comp.
		/// </summary>
		/// <param name="comp">The comp.</param>
		/// <param name="sw">The writer.</param>
		void OutputComp(OptiCompetitorResults comp, StreamWriter sw)
		{
			string rt = comp.Disqualification;
			// A disqualification text wins over the time; a time is written only when positive and
			// under 24 hours, otherwise the column stays empty.
			if (string.IsNullOrEmpty(comp.Disqualification) && comp.RuntimeDisplay != null)
			{
				if (comp.RuntimeDisplay.Value > 0 && comp.RuntimeDisplay.Hours < 24)
				{
					rt = comp.RuntimeDisplay.ToString(comp.RuntimeDisplayPrecision, false,RoundingMode.Trim);
				}
			}
			if (rt == null)
			{
				rt = "";
			}
			var columns = new[]{
					comp.Rank > 0 && comp.Rank<Int32.MaxValue ? comp.Rank.ToString():"",
					rt.Replace(".",Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator),
					comp.Bib.ToString(),
					comp.Lane.ToString(),
					comp.Lastname,
					comp.Firstname,
					comp.Club,
					comp.YearOrBirthday,
					comp.Distance.ToString(OptiExchange.en_us),
					comp.KilometerTime,
					comp.AverageSpeed,
					comp.DifferenceToWinner,
					comp.HorseUnits,
					comp.MissingLaps.ToString(),
					"",
				};
			var line = string.Join(";", columns);
			sw.WriteLine(line);
		}
	}
}
