using System.Collections.Generic;
using System.Xml.Serialization;

namespace OptiCx.Exchange.Xml
{
    /// <summary>
    /// One heat with its results as written to an OptiCX result file. Every value is text and an
    /// unset (null) value is left out of the file. The names match what OptiXmlImport reads back.
    /// </summary>
    [XmlRoot("Heat")]
    public class ExchangeHeatResult
    {
        public const string FileExtension = ".xml";

        /// <summary>
        /// Each attribute takes the property's name in the file unless a name is given.
        /// </summary>
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string HeatId { get; set; }
        [XmlAttribute] public string SessionId { get; set; }
        [XmlAttribute] public string EventId { get; set; }
        [XmlAttribute] public string Runtime { get; set; }
        [XmlAttribute] public string Starttime { get; set; }
        [XmlAttribute] public string Wind { get; set; }
        [XmlAttribute] public string WindUnit { get; set; }
        /// <summary>
        /// The property name carries the unit; in the file the attribute is just Distance.
        /// </summary>
        [XmlAttribute("Distance")] public string DistanceMeters { get; set; }

        /// <summary>
        /// Each result is its own Comp element directly under Heat, with no wrapping list element.
        /// </summary>
        [XmlElement("Comp")]
        public List<ExchangeCompetitorHeatResult> Results { get; set; } = new List<ExchangeCompetitorHeatResult>();
    }

    /// <summary>
    /// Competitor data only; ExchangeCompetitorHeatResult adds the result values on top.
    /// </summary>
    public class ExchangeCompetitor
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Bib { get; set; }
        [XmlAttribute] public string Lane { get; set; }
        [XmlAttribute] public string Class { get; set; }
        [XmlAttribute] public string Lastname { get; set; }
        [XmlAttribute] public string Firstname { get; set; }
        [XmlAttribute] public string Nation { get; set; }
        [XmlAttribute] public string Club { get; set; }
        [XmlAttribute] public string Team { get; set; }
        [XmlAttribute] public string Year { get; set; }
        [XmlAttribute] public string Gender { get; set; }
        [XmlAttribute] public string City { get; set; }
        [XmlAttribute] public string Code { get; set; }
        [XmlAttribute] public string HorseDriver { get; set; }
        [XmlAttribute] public string HorseOwner { get; set; }
        [XmlAttribute] public string Horse { get; set; }
        [XmlAttribute] public string Reserved1 { get; set; }
        [XmlAttribute] public string Reserved2 { get; set; }
        [XmlAttribute] public string Reserved3 { get; set; }
        [XmlAttribute] public string Comment { get; set; }
        [XmlAttribute] public string HorseUnits { get; set; }
    }

    /// <summary>
    /// A result is one Comp element holding the competitor's attributes and these together.
    /// </summary>
    public class ExchangeCompetitorHeatResult : ExchangeCompetitor
    {
        [XmlAttribute] public string Rank { get; set; }
        [XmlAttribute] public string State { get; set; }
        [XmlAttribute] public string Disqualification { get; set; }
        /// <summary>
        /// The competitor's own runtime, separate from the heat-level Runtime on Heat.
        /// </summary>
        [XmlAttribute] public string Runtime { get; set; }
        [XmlAttribute] public string RuntimeFullPrecision { get; set; }
        [XmlAttribute] public string Starttime { get; set; }
        [XmlAttribute] public string Finishtime { get; set; }
        [XmlAttribute] public string Distance { get; set; }
        [XmlAttribute] public string DifferenceToWinner { get; set; }
        [XmlAttribute] public string DifferenceToPrevious { get; set; }
        [XmlAttribute] public string Reaction { get; set; }
    }
}
