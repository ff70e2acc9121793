/*
 * Describes a request for a transaction list between StartTime and EndTime. When no XML element
 * supplies them, both default to DateTime.MinValue and TransactionTimeSearch defaults to "Closed".
 */
using System;
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSRequestTransactionList : SNSPackageItem
    {
        [XmlElement("StartTime")]
        public DateTime StartTime { get; set; }

        [XmlElement("EndTime")]
        public DateTime EndTime { get; set; }

        [XmlElement("TransactionTimeSearch")]
        public string TransactionTimeSearch { get; set; }

        public SNSRequestTransactionList() : base()
        {
            this.StartTime = new DateTime();
            this.EndTime = new DateTime();
            this.TransactionTimeSearch = "Closed";
        }
    }
}
