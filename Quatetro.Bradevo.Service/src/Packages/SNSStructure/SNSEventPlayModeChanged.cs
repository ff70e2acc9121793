/*
 * Event reporting a lane's new start mode as a free-form string; both fields start empty so their
 * elements are written.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSEventPlayModeChanged.
    /// </summary>
    public class SNSEventPlayModeChanged : SNSPackageItem
    {
        [XmlElement("LaneData")]
        public SNSDataLane LaneData { get; set; }

        [XmlElement("StartMode")]
        public string StartMode { get; set; }

        public SNSEventPlayModeChanged()
        {
            LaneData = new SNSDataLane();
            StartMode = "";
        }
    }
}
