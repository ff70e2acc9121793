/*
 * Asks for transactions between StartDate and EndDate. Each is written as its own XML element and
 * defaults to DateTime.MinValue.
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


        public SNSRequestTransactions() : base()
        {
            this.StartDate = new DateTime();
            this.EndDate = new DateTime();
        }
    }
}
