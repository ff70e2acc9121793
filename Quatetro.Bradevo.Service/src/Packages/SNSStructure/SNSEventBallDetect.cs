/*
 * Event holding only the lane where a ball was detected; LaneData starts as an empty lane so the
 * element is written even if never set.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSEventBallDetect.
    /// </summary>
    public class SNSEventBallDetect : SNSPackageItem
    {
        [XmlElement("LaneData")]
        public SNSDataLane LaneData { get; set; }

        public SNSEventBallDetect()
        {
            LaneData = new SNSDataLane();
        }
    }
}
