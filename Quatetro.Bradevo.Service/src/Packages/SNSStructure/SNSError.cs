/*
 * Error item that SNSParser puts into a package when XML cannot be read. With no constructor,
 * unset strings are left out of the XML.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSError.
    /// </summary>
    public class SNSError : SNSPackageItem
    {
        [XmlElement("ErrorType")]
        public string ErrorType { get; set; }

        [XmlElement("ErrorDescription")]
        public string ErrorDescription { get; set; }
    }
}
