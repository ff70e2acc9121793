/*
 * Request item carrying a start and end date; both are DateTime.MinValue until set or filled from
 * XML elements.
 */
using System;
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSRequestTransactions : SNSPackageItem
    {
        [XmlElement("StartDate")]
        public DateTime StartDate { get; set; }

        [XmlElement("EndDate")]
        public DateTime EndDate { get; set; }

        public SNSRequestTransactions()
        {
            StartDate = new DateTime();
            EndDate = new DateTime();
        }
    }
}
