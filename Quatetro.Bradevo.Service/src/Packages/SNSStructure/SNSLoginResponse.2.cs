/*
 * Holds the server's answer to a login request as two XML elements. A response without IsSuccess
 * reads as a failure with an empty ErrorMessage, because the constructor sets those defaults.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSLoginResponse : SNSPackageItem
    {
        [XmlElement("IsSuccess")]
        public bool IsSuccess { get; set; }

        [XmlElement("ErrorMessage")]
        public string ErrorMessage { get; set; }

        public SNSLoginResponse()
            : base()
        {
            IsSuccess = false;
            ErrorMessage = "";
        }
    }
}
