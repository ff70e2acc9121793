/*
 * Abstract base for every item type a package can carry.
 */
namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public abstract class SNSPackageItem
    {
        protected SNSPackageItem() { }
    }
}
