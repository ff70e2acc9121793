/*
 * Common abstract base for every item type a package carries.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public abstract class SNSPackageItem { }
}
