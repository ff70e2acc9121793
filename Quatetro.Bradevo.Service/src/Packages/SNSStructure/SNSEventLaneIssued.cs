/*
 * Event for a lane being issued, carrying the lane, its bowlers and one team.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSEventLaneIssued.
    /// </summary>
    public class SNSEventLaneIssued : SNSPackageItem
    {
        [XmlElement("LaneData")]
        public SNSDataLane LaneData { get; set; }

        [XmlElement("Bowlers")]
        public SNSDataBowler[] Bowlers { get; set; }

        /// <summary>
        /// Holds a single team even though its XML element is named Teams, whereas Bowlers is
        /// written as repeated Bowlers elements.
        /// </summary>
        [XmlElement("Teams")]
        public SNSDataTeam TeamData { get; set; }

        public SNSEventLaneIssued()
        {
            LaneData = new SNSDataLane();
            Bowlers = new SNSDataBowler[0];
            TeamData = new SNSDataTeam();
        }
    }
}
