/*
 * Event for one throw, bundling ball, lane, bowler, team and scoresheet data with the game type
 * and a cross-lane flag.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSEventBallThrown.
    /// </summary>
    public class SNSEventBallThrown : SNSPackageItem
    {
        [XmlElement("BallData")]
        public SNSDataBall BallData { get; set; }

        [XmlElement("LaneData")]
        public SNSDataLane LaneData { get; set; }

        [XmlElement("BowlerData")]
        public SNSDataBowler BowlerData { get; set; }

        [XmlElement("TeamData")]
        public SNSDataTeam TeamData { get; set; }

        [XmlElement("ScoresheetData")]
        public SNSDataScoresheet ScoresheetData { get; set; }

        [XmlElement("GameType")]
        public string GameType { get; set; }

        [XmlElement("IsCrosslane")]
        public bool IsCrosslane { get; set; } //false = No, true = Yes

        [XmlElement("EventIdentifierBradevo")]
        public string EventIdentifierBradevo { get; set; }

        /// <summary>
        /// Only ball and lane data are created here. Bowler, team and scoresheet data stay null and
        /// are left out of the XML until the sender fills them.
        /// </summary>
        public SNSEventBallThrown()
        {
            BallData = new SNSDataBall();
            LaneData = new SNSDataLane();
            GameType = "";
            IsCrosslane = false;
        }
    }
}
