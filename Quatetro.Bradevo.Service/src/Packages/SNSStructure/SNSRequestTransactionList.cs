/*
 * Request item asking for a transaction list between two times.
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

        public SNSRequestTransactionList()
        {
            // new DateTime() is DateTime.MinValue, so unset bounds serialize as the earliest date;
            // the search mode defaults to "Closed".
            StartTime = new DateTime();
            EndTime = new DateTime();
            TransactionTimeSearch = "Closed";
        }
    }
}
