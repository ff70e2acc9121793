/*
 * An event item holding a single Filename string, which starts empty so its element is always
 * written.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSEventTransactionList 
        : SNSPackageItem
    {
        [XmlElement(ElementName = "Filename")]
        public string Filename { get; set; }

        public SNSEventTransactionList()
         : base()
        {
            Filename = "";
        }
    }
}
