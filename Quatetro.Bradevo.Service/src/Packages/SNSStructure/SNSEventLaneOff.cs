/*
 * Event holding only the lane that was turned off; LaneData starts as an empty lane so the element
 * is written even if never set.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSEventLaneOff.
    /// </summary>
    public class SNSEventLaneOff : SNSPackageItem
    {
        [XmlElement("LaneData")]
        public SNSDataLane LaneData { get; set; }

        public SNSEventLaneOff()
        {
            LaneData = new SNSDataLane();
        }
    }
}
