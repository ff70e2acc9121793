/*
 * Pairs a bowler with a scoresheet; with no constructor, both start null and are left out of the
 * XML until assigned.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSEventScoreCorrect 
        : SNSPackageItem
    {
        [XmlElement(ElementName = "BowlerData")]
        public SNSDataBowler BowlerData { get; set; }

        [XmlElement(ElementName = "ScoresheetData")]
        public SNSDataScoresheet ScoresheetData { get; set; }
    }
}
