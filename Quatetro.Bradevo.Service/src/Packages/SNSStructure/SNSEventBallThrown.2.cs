/*
 * Reports a thrown ball with its ball, lane, bowler, team and scoresheet data, plus a game type, a
 * crosslane flag and an event identifier.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSEventBallThrown
        : SNSPackageItem
    {
        [XmlElement(ElementName = "BallData")]
        public SNSDataBall BallData { get; set; }

        [XmlElement(ElementName = "LaneData")]
        public SNSDataLane LaneData { get; set; }

        [XmlElement(ElementName = "BowlerData")]
        public SNSDataBowler BowlerData { get; set; }

        [XmlElement(ElementName = "TeamData")]
        public SNSDataTeam TeamData { get; set; }

        [XmlElement(ElementName = "ScoresheetData")]
        public SNSDataScoresheet ScoresheetData { get; set; }

        [XmlElement(ElementName = "GameType")]
        public string GameType { get; set; }

        [XmlElement(ElementName = "IsCrosslane")]
        public bool IsCrosslane { get; set; }

        [XmlElement(ElementName = "EventIdentifierBradevo")]
        public string EventIdentifierBradevo { get; set; }

        /// <summary>
        /// Only the ball, lane, game type and crosslane flag get defaults; bowler, team, scoresheet
        /// and the event identifier stay null, and XmlSerializer leaves out their elements until
        /// they are set.
        /// </summary>
        public SNSEventBallThrown()
            : base()
        {
            BallData = new SNSDataBall();
            LaneData = new SNSDataLane();
            GameType = "";
            IsCrosslane = false;
        }
    } 
}
