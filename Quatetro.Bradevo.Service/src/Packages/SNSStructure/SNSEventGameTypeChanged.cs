/*
 * Event reporting a lane's new game type as a string; the lane data and game type start empty so
 * both elements are written.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSEventGameTypeChanged.
    /// </summary>
    public class SNSEventGameTypeChanged : SNSPackageItem
    {
        [XmlElement("LaneData")]
        public SNSDataLane LaneData { get; set; }

        [XmlElement("GameType")]
        public string GameType { get; set; }

        public SNSEventGameTypeChanged()
        {
            LaneData = new SNSDataLane();
            GameType = "";
        }
    }
}
