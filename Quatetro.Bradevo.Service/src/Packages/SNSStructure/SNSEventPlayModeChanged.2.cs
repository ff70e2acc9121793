/*
 * An event item that pairs a lane with a StartMode string; both start empty, so their elements are
 * written even when nothing was set.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSEventPlayModeChanged 
        : SNSPackageItem
    {
        [XmlElement(ElementName = "LaneData")]
        public SNSDataLane LaneData { get; set; }

        [XmlElement(ElementName = "StartMode")]
        public string StartMode { get; set; }

        public SNSEventPlayModeChanged()
            : base()
        {
            LaneData = new SNSDataLane();
            StartMode = "";
        }
    }
}
