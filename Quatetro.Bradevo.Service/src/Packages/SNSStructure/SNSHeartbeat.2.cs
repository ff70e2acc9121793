/*
 * A package item with no data of its own; only its type is serialized.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSHeartbeat 
        : SNSPackageItem
    {
        public SNSHeartbeat()
            : base()
        {
        }
    }
}
