/*
 * An event item that pairs a lane with a game type string; both start empty, so both elements are
 * written even when nothing was set.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSEventGameTypeChanged
     : SNSPackageItem
    {
        [XmlElement(ElementName = "LaneData")]
        public SNSDataLane LaneData { get; set; }

        [XmlElement(ElementName = "GameType")]
        public string GameType { get; set; }

        public SNSEventGameTypeChanged()
            : base()
        {
            LaneData = new SNSDataLane();
            GameType = "";
        }
    }
}
