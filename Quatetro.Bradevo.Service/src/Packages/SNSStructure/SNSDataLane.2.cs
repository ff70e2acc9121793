/*
 * Identifies a lane by number and name and records its pinsetter type; the event items embed one
 * as LaneData. The constructor starts it at 0 with empty strings.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSDataLane 
        : SNSPackageItem
    {
        [XmlElement(ElementName = "LaneNumber")]
        public int LaneNumber { get; set; }

        [XmlElement(ElementName = "LaneName")]
        public string LaneName { get; set; }

        [XmlElement(ElementName = "PinsetterType")]
        public string PinsetterType { get; set; }
        
        public SNSDataLane()
            : base()
        {
            LaneNumber = 0;
            LaneName = "";
            PinsetterType = "";
        }
    }
}
