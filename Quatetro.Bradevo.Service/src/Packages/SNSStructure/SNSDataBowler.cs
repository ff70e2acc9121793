/*
 * Bowler details carried inside the lane-issued, ball-thrown and score-correction events,
 * serialized as XML elements.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSDataBowler.
    /// </summary>
    public class SNSDataBowler : SNSPackageItem
    {
        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("SeriesScratchTotal")]
        public int SeriesScratchTotal { get; set; }

        [XmlElement("GameScratchTotal")]
        public int GameScratchTotal { get; set; }

        [XmlElement("HomeLane")]
        public int HomeLane { get; set; }

        [XmlElement("TeamIdentifier")]
        public string TeamIdentifier { get; set; }

        [XmlElement("IdentifierBradevo")]
        public string IdentifierBradevo { get; set; }

        [XmlElement("Handicap")]
        public int Handicap { get; set; }

        /// <summary>
        /// Strings start empty because XmlSerializer leaves out null string properties, so these
        /// elements are written even if never set. The totals and handicap keep their default of 0.
        /// </summary>
        public SNSDataBowler()
        {
            Name = "";
            HomeLane = 0;
            TeamIdentifier = "";
            IdentifierBradevo = "";
        }
    }
}
