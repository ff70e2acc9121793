/*
 * Identifies a lane by number, name and pinsetter type; the lane events embed it as LaneData.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSDataLane.
    /// </summary>
    public class SNSDataLane : SNSPackageItem
    {
        [XmlElement("LaneNumber")]
        public int LaneNumber { get; set; }

        [XmlElement("LaneName")]
        public string LaneName { get; set; }

        [XmlElement("PinsetterType")]
        public string PinsetterType { get; set; }

        /// <summary>
        /// Empty strings keep the name and type elements in the XML.
        /// </summary>
        public SNSDataLane()
        {
            LaneNumber = 0;
            LaneName = "";
            PinsetterType = "";
        }
    }
}
