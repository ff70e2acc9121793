/*
 * Event carrying only a file name, empty by default, with no transaction data of its own.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSEventTransactionList.
    /// </summary>
    public class SNSEventTransactionList : SNSPackageItem
    {
        [XmlElement("Filename")]
        public string Filename { get; set; }

        public SNSEventTransactionList()
        {
            Filename = "";
        }
    }
}
