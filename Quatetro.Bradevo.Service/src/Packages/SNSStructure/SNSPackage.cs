/*
 * Root XML object for one package, holding a postmark and a list of items. XmlSerializer reads and
 * writes the items through PackageItemsArray, while code adds and removes them on the internal
 * list, which is not serialized.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    [XmlRoot("SNSPackage")]
    public class SNSPackage
    {
        internal List<SNSPackageItem> PackageItems;

        [XmlElement("Postmark")]
        public SNSPostmark Postmark { get; set; }

        [XmlElement("PackageItems", Form = XmlSchemaForm.Unqualified)]
        public SNSPackageItem[] PackageItemsArray
        {
            // Each get builds a new array, so changing that array does not change the package.
            get { return PackageItems.ToArray(); }
            // The setter appends rather than replaces, so assigning twice keeps both sets of
            // items; it needs the list Construct created.
            set
            {
                if (value != null)
                    PackageItems.AddRange(value);
            }
        }

        public SNSPackage() { Construct(); }
        private void Construct()
        {
            Postmark = new SNSPostmark();
            PackageItems = new List<SNSPackageItem>();
        }

        public void AddPackageItems(SNSPackageItem ItemToAdd)
        {
            if (PackageItems != null)
                PackageItems.Add(ItemToAdd);
        }

        public void RemovePackageItems(SNSPackageItem ItemToRemove)
        {
            if (PackageItems != null)
                PackageItems.Remove(ItemToRemove);
        }
    }
}
