/*
 * Login item naming the notification client type as a string; it is empty by default, so the
 * element is written even if never set.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSLoginRequest.
    /// </summary>   
    public class SNSLoginRequest : SNSPackageItem
    {
        [XmlElement("NotificationClientType")]
        public string NotificationClientType { get; set; }

        public SNSLoginRequest()
        {
            NotificationClientType = "";
        }
    }
}
