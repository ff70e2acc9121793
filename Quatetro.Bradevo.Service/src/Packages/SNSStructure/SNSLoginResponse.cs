/*
 * Login reply item read from a package; IsSuccess stays false and ErrorMessage stays empty when
 * the XML leaves those elements out.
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
        {
            IsSuccess = false;
            ErrorMessage = "";
        }
    }
}
