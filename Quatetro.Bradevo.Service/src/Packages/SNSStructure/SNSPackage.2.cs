/*
 * Serves as the XML root of one message: a postmark plus a list of items whose types derive from
 * SNSPackageItem.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    [XmlRoot("SNSPackage")]
    public class SNSPackage
    {
        [XmlElement("Postmark")]
        public SNSPostmark Postmark { get; set; }

        internal List<SNSPackageItem> PackageItems;

        /// <summary>
        /// The getter returns a new array, so editing it leaves the package unchanged. The setter
        /// appends to the list instead of replacing it and ignores null. Each item is written as
        /// its own PackageItems element.
        /// </summary>
        [XmlElement("PackageItems", Form = XmlSchemaForm.Unqualified)]
        public SNSPackageItem[] PackageItemsArray
        {
            get
            {
                return PackageItems.ToArray();
            }

            set
            {
                if (value != null)
                    PackageItems.AddRange(value);
            }
        }

        public SNSPackage()
            : base()
        {
            Construct();
        }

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
