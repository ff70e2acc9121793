/*
 * Describes one bowler: name, scratch totals for the game and the series, home lane, team
 * identifier, handicap and a further identifier, each written as an element of the same name.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSDataBowler
        : SNSPackageItem
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "SeriesScratchTotal")]
        public int SeriesScratchTotal { get; set; }

        [XmlElement(ElementName = "GameScratchTotal")]
        public int GameScratchTotal { get; set; }

        [XmlElement(ElementName = "HomeLane")]
        public int HomeLane { get; set; }

        [XmlElement(ElementName = "TeamIdentifier")]
        public string TeamIdentifier { get; set; }

        [XmlElement(ElementName = "IdentifierBradevo")]
        public string IdentifierBradevo { get; set; }

        [XmlElement(ElementName = "Handicap")]
        public int Handicap { get; set; }
        
        /// <summary>
        /// String members start empty rather than null, so XmlSerializer writes them as empty
        /// elements instead of leaving them out; the totals and handicap stay at zero.
        /// </summary>
        public SNSDataBowler()
            : base()
        {
            Name = "";
            HomeLane = 0;
            TeamIdentifier = "";
            IdentifierBradevo = "";
        }
    }
}
