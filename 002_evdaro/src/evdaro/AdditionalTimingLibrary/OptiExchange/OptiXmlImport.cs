/*
 * Builds OptiMeet and OptiHeat objects from XML. The XML can come from a file picked in an open
 * dialog, a file path, or a string. A meet turns into sessions, then events, then heats, then
 * competitors. Each level is gathered with Descendants, so matching elements at any depth count,
 * not only direct children. Missing or unparsable attributes fall back to an empty string, 0,
 * DateTime.MinValue or a default Time, but unknown enum names throw. The dialog methods store the
 * chosen folder in the shared settings as the next dialog's start folder.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Competition;
using Microsoft.Win32;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
	public class OptiXmlImport
	{
		private OptiExchange optiExchange;
		private OptiXmlImportSettings settings;

		public OptiXmlImport(OptiExchange optiExchange)
		{
			this.optiExchange = optiExchange;
			settings = optiExchange.Settings.OptiXmlImport;
		}

		/// <summary>
		/// Returns null when the dialog is cancelled. The folder is stored only after parsing
		/// succeeds, so an exception from loading leaves the remembered folder unchanged.
		/// </summary>
		public OptiMeet QueryForEventFile()
		{

			var dialog = new OpenFileDialog();
			dialog.Title = Localization.Strings.OpenEventFile;
			dialog.Filter = Localization.Strings.OpenEventFileFilter;
			dialog.InitialDirectory = settings.MostRecentDirectory;
			var result = dialog.ShowDialog();
			if (result == true)
			{
				OptiMeet meet = ProcessMeetFile(dialog.FileName);
				settings.MostRecentDirectory = System.IO.Path.GetDirectoryName(dialog.FileName);
				return meet;
			}
			else
			{
				return null;
			}
		}

		public OptiMeet ProcessMeetFile(string filename)
		{
			// XElement.Load throws on a missing file or malformed XML, and the exception is not
			// caught here.
			XElement xml = XElement.Load(filename);
			return ProcessMeet(xml);
		}
		

		/// <summary>
		/// Accepts a whole meet document held in a string instead of a file, then builds it the
		/// same way as ProcessMeetFile.
		/// </summary>
		public OptiMeet ProcessMeetInOneLine(String meetLine)
		{
			System.Xml.Linq.XElement xml = System.Xml.Linq.XElement.Parse(meetLine);
			return ProcessMeet(xml);
		}

		/// <summary>
		/// Reads the meet's own attributes from the root element; any attribute that is absent
		/// becomes an empty string.
		/// </summary>
		OptiMeet ProcessMeet(System.Xml.Linq.XElement xml)
		{
			OptiMeet optiMeet = new OptiMeet()
			{
				Name = GetString(xml.Attribute("Name")),
				City = GetString(xml.Attribute("City")),
				Nation = GetString(xml.Attribute("Nation")),
				Organizer = GetString(xml.Attribute("Organizer")),
				Promoter = GetString(xml.Attribute("Promoter")),
				Timekeeping = GetString(xml.Attribute("Timekeeping")),
				Tag = GetString(xml.Attribute("Tag")),
				Sessions = xml.Descendants("Session").Select(e => ProcessSession(e)).ToList()
			};
			return optiMeet;
		}

		/// <summary>
		/// Follows the same flow as QueryForEventFile, but for a single heat document; the file
		/// path is passed on as the heat's fallback Tag.
		/// </summary>
		public OptiHeat QueryForHeatFile()
		{

			var dialog = new OpenFileDialog();
			dialog.Title = Localization.Strings.OpenHeatFile;
			dialog.Filter = Localization.Strings.OpenHeatFileFilter;
			dialog.InitialDirectory = settings.MostRecentDirectory;
			var result = dialog.ShowDialog();
			if (result == true)
			{
				OptiHeat heat = ProcessHeatFile(dialog.FileName);
				settings.MostRecentDirectory = System.IO.Path.GetDirectoryName(dialog.FileName);
				return heat;
			}
			else
			{
				return null;
			}
		}


		public OptiHeat ProcessHeatFile(string filename)
		{
			System.Xml.Linq.XElement xml = System.Xml.Linq.XElement.Load(filename);
			return GetHeat(xml, filename);
		}

		/// <summary>
		/// Only standalone heat files supply filename. Heats read inside a meet pass null, so
		/// without a Tag attribute their Tag becomes an empty string.
		/// </summary>
		OptiHeat GetHeat(XElement x, string filename=null)
		{
			// WindMeasurement is parsed by member name (ignoring case) or number, so "2" is
			// Measurement_5Seconds; an unknown name throws rather than defaulting. A
			// DistanceUser attribute forces DistanceType to User whatever DistanceType says.
			OptiHeat heat = new OptiHeat()
			{
				HeatName = GetString(x.Attribute("Name")),
				ScheduledStarttime = new Time(GetString(x.Attribute("Starttime")), true),
				Nr = GetInt(x.Attribute("Nr")),
				Tag = x.Attribute("Tag") != null ? GetString(x.Attribute("Tag")) : filename ?? "",
				DistanceMeters = x.Attribute("Distance") != null ? (int?)GetInt(x.Attribute("Distance")) : null,
				WindMeasurement = x.Attribute("WindMeasurement") != null ? (WindMeasurements?)Enum.Parse(typeof(WindMeasurements), x.Attribute("WindMeasurement").Value, true) : null,
				DistanceUser = x.Attribute("DistanceUser") != null ? x.Attribute("DistanceUser").Value : null,
				DistanceType = x.Attribute("DistanceUser") != null ? DistanceTypes.User : x.Attribute("DistanceType")!=null ? (DistanceTypes?) Enum.Parse(typeof(DistanceTypes), x.Attribute("DistanceType").Value, true):null,
				Competitors = x.Descendants("Comp").Select(a=>ProcessComp(a)).ToList()
			};
			return heat;
		}
		/// <summary>
		/// An absent attribute gives a default-constructed Time; a present value goes through the
		/// same Time string constructor as the heat start time.
		/// </summary>
		Time GetTime(XAttribute a)
		{
			if (a!=null)
			{
				return new Time(a.Value,true);
			}
			return new Time();
		}

		/// <summary>
		/// Only the exact year-month-day form with dashes parses. Any other form, or an absent
		/// attribute, gives DateTime.MinValue.
		/// </summary>
		DateTime GetDate(XAttribute a)
		{
			if (a != null)
			{
				DateTime dt;
				if (DateTime.TryParseExact(a.Value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
				{
					return dt;
				}
			}
			return DateTime.MinValue;
		}
		decimal GetDecimal(XAttribute a)
		{
			if (a != null)
			{
				decimal result = 0.0M;
				// Parses with the invariant culture, so a dot is the decimal separator on every
				// machine; failure gives 0.
				if (Decimal.TryParse(a.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out result))
				{
					return result;
				}
			}
			return 0.0M;
		}
		
		string GetAttribute(XmlNode xml, string key)
		{
			XmlAttribute xmlAttribute = xml.Attributes[key];
			if (xmlAttribute!=null)
			{
				return xmlAttribute.Value ?? "";
			}

			return "";
		}
		/// <summary>
		/// Never returns null, so every string field read through this method is at least an empty
		/// string.
		/// </summary>
		string GetString(XAttribute a)
		{
			if (a == null)
			{
				return "";
			}
			return a.Value;
		}
		/// <summary>
		/// Parses with the current culture. An absent value, a non-numeric value or one outside the
		/// Int32 range gives 0, so 0 also stands for missing.
		/// </summary>
		int GetInt(XAttribute a)
		{
			if (a != null)
			{
				int result = 0;
				if (int.TryParse(a.Value, out result))
				{
					return result;
				}
			}
			return 0;
		}

		/// <summary>
		/// Date is the only field here read through the strict GetDate format.
		/// </summary>
		OptiSession ProcessSession(XElement sess)
		{
			OptiSession optiSession = new OptiSession()
			{
				Name = GetString(sess.Attribute("Name")),
				Nr=GetInt(sess.Attribute("Nr")),
				Location = GetString(sess.Attribute("Location")),
				Type = GetString(sess.Attribute("Type")),
				Date = GetDate(sess.Attribute("Date")),
				Tag = GetString(sess.Attribute("Tag")),
				Events = sess.Descendants("Event").Select(e => ProcessEvent(e)).ToList()
			};
			return optiSession;
		}

		/// <summary>
		/// DistanceUser overrides DistanceType just as in GetHeat. The event's Tag is filled from
		/// the EventId attribute rather than from a Tag attribute.
		/// </summary>
		OptiEvent ProcessEvent(XElement ev)
		{
			OptiEvent optiEvent = new OptiEvent()
			{
				Name = GetString(ev.Attribute("Name")),
				Nr = GetInt(ev.Attribute("Nr")),
				DistanceMeters = ev.Attribute("Distance") != null ? (int?)GetInt(ev.Attribute("Distance")) : null,
				WindMeasurement = ev.Attribute("WindMeasurement") != null? (WindMeasurements?) Enum.Parse(typeof(WindMeasurements), ev.Attribute("WindMeasurement").Value, true):null,
				DistanceUser = ev.Attribute("DistanceUser") != null ? ev.Attribute("DistanceUser").Value : null,
				DistanceType = ev.Attribute("DistanceUser")!= null ? DistanceTypes.User : ev.Attribute("DistanceType") != null ? (DistanceTypes?)Enum.Parse(typeof(DistanceTypes), ev.Attribute("DistanceType").Value, true) : null,
				Tag = GetString(ev.Attribute("EventId")),
				Heats = ev.Descendants("Heat").Select(a => ProcessHeat(a)).ToList()
			};
			return optiEvent;

		}
		/// <summary>
		/// Calls GetHeat without a file path.
		/// </summary>
		OptiHeat ProcessHeat(XElement ev)
		{
			return GetHeat(ev);
		}
		/// <summary>
		/// Only identity and entry fields are read; rank, runtime and other result fields keep
		/// their defaults.
		/// </summary>
		OptiCompetitorResults ProcessComp(XElement c)
		{
			OptiCompetitorResults optiCompetitor = new OptiCompetitorResults()
			{
				Bib = GetInt(c.Attribute("Bib")),
				Lane = GetInt(c.Attribute("Lane")),
				Lastname = GetString(c.Attribute("Lastname")),
				Firstname = GetString(c.Attribute("Firstname")),
				Nation = GetString(c.Attribute("Nation")),
				Club = GetString(c.Attribute("Club")),
				Code = GetString(c.Attribute("Code")),
				Gender = GetString(c.Attribute("Gender")),
				Horse = GetString(c.Attribute("Horse")),
				HorseDriver = GetString(c.Attribute("HorseDriver")),
				HorseOwner = GetString(c.Attribute("HorseOwner")),
				City = GetString(c.Attribute("City")),
				Team = GetString(c.Attribute("Team")),
				Class = GetString(c.Attribute("Class")),
				Reserved1 = GetString(c.Attribute("Reserved1")),
				Reserved2 = GetString(c.Attribute("Reserved2")),
				Reserved3 = GetString(c.Attribute("Reserved3")),
				Reserved4 = GetString(c.Attribute("Reserved4")),
				Reserved5 = GetString(c.Attribute("Reserved5")),
				Distance = GetDecimal(c.Attribute("Distance")),
				Starttime = GetTime(c.Attribute("Starttime"))
			};
			return optiCompetitor;
		}
	}
}
