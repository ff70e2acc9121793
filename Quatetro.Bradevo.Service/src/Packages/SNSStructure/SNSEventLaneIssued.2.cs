/*
 * Lists the bowlers and one team for a lane. TeamData is written under the element name "Teams"
 * even though it holds a single SNSDataTeam, and each bowler becomes a separate "Bowlers" element.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSEventLaneIssued 
        : SNSPackageItem
    {
        [XmlElement(ElementName = "LaneData")]
        public SNSDataLane LaneData { get; set; }

        [XmlElement(ElementName = "Bowlers")]
        public SNSDataBowler[] Bowlers { get; set; }

        [XmlElement(ElementName = "Teams")]
        public SNSDataTeam TeamData { get; set; }

        public SNSEventLaneIssued()
            : base()
        {
            LaneData = new SNSDataLane();
            Bowlers = new SNSDataBowler[0];
            TeamData = new SNSDataTeam();
        }
    }
}
