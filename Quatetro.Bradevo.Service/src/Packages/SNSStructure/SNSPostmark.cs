/*
 * Send and receive timestamps of a package, both set to the same local time at construction until
 * XML or callers overwrite them.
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
        {
            TimeSent = DateTime.Now;
            TimeReceived = TimeSent;
        }
    }
}
