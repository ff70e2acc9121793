/*
 * A package item carrying one NotificationClientType string, which starts empty so its element is
 * always written.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSLoginRequest 
        : SNSPackageItem
    {
        [XmlElement(ElementName = "NotificationClientType")]
        public string NotificationClientType { get; set; }

        public SNSLoginRequest() 
            : base()
        {
            NotificationClientType = "";
        }
    }
}
