/*
 * Gives a team's name, identifier and handicap; SNSEventBallThrown and SNSEventLaneIssued carry
 * one as TeamData. Strings start empty, so their elements are always written.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSDataTeam 
        : SNSPackageItem
    {
        [XmlElement(ElementName = "TeamName")]
        public string TeamName { get; set; }

        [XmlElement(ElementName = "TeamIdentifier")]
        public string TeamIdentifier { get; set; }

        [XmlElement(ElementName = "TeamHandicap")]
        public int TeamHandicap { get; set; }
        
        public SNSDataTeam() 
            : base()
        {
            TeamName = "";
            TeamIdentifier = "";
            TeamHandicap   = 0;
        }
    }
}
