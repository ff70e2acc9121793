/*
 * Team data embedded as TeamData in the lane-issued and ball-thrown events. The defaults are empty
 * strings and a zero handicap, so every element is written.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSDataTeam.
    /// </summary>
    public class SNSDataTeam : SNSPackageItem
    {
        [XmlElement("TeamName")]
        public string TeamName { get; set; }

        [XmlElement("TeamIdentifier")]
        public string TeamIdentifier { get; set; }

        [XmlElement("TeamHandicap")]
        public int TeamHandicap { get; set; }

        public SNSDataTeam()
        {
            TeamName = "";
            TeamIdentifier = "";
            TeamHandicap = 0;
        }
    }
}
