/*
 * Carries a package's send and receive times. Both start at the construction time, and
 * DataReceiver later overwrites TimeReceived with the local time of receipt.
 */
using System;
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSPostmark
    {
        [XmlElement("TimeSent")]
        public DateTime TimeSent { get; set; }

        [XmlElement("TimeReceived")]
        public DateTime TimeReceived { get; set; }

        public SNSPostmark()
            : base()
        {
            TimeSent = DateTime.Now;
            TimeReceived = TimeSent;
        }
    }
}
