/*
 * An event item whose only content is a lane, created as an empty SNSDataLane so its element is
 * always written.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSEventBallDetect 
        : SNSPackageItem
    {
        [XmlElement(ElementName = "LaneData")]
        public SNSDataLane LaneData { get; set; }

        public SNSEventBallDetect()
            : base()
        {
            LaneData = new SNSDataLane();
        }
    }
}
