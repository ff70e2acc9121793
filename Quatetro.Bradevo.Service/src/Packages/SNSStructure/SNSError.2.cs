/*
 * Reports a failure as a type and a description; SNSParser.PackageFromString returns one when the
 * XML cannot be read.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSError
     : SNSPackageItem
    {
        [XmlElement(ElementName = "ErrorType")]
        public string ErrorType { get; set; }

        [XmlElement(ElementName = "ErrorDescription")]
        public string ErrorDescription { get; set; }

    }
}
