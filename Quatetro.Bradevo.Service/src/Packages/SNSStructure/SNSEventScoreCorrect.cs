/*
 * Event pairing a bowler with a corrected scoresheet. The empty constructor leaves both null, so
 * each is left out of the XML until set.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSEventScoreCorrect.
    /// </summary>
    public class SNSEventScoreCorrect : SNSPackageItem
    {
        [XmlElement("BowlerData")]
        public SNSDataBowler BowlerData { get; set; }

        [XmlElement("ScoresheetData")]
        public SNSDataScoresheet ScoresheetData { get; set; }

        public SNSEventScoreCorrect()
        {
        }
    }
}
