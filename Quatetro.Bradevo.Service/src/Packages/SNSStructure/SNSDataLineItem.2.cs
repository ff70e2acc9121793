/*
 * Holds one sold line within a transaction: lane, controller identifier, name, unit amount,
 * quantity and total. AmountTotal is stored as given; nothing here computes it from AmountUnit and
 * Quantity.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSDataLineItem
     : SNSPackageItem
    {
        [XmlElement(ElementName = "Lane")]
        public int Lane { get; set; }

        [XmlElement(ElementName = "EnterpriseControllerIdentifier")]
        public string EnterpriseControllerIdentifier { get; set; }

        [XmlElement(ElementName = "AmountUnit")]
        public double AmountUnit { get; set; }

        [XmlElement(ElementName = "Quantity")]
        public double Quantity { get; set; }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "AmountTotal")]
        public double AmountTotal { get; set; }
        
        public SNSDataLineItem()
         : base()
        {
            // Lane starts at -1 rather than 0, so an item whose lane was never set serializes as
            // -1.
            Lane = -1;
            EnterpriseControllerIdentifier = "";
            AmountUnit = 0;
            Quantity = 0;
            Name = "";
            AmountTotal = 0;
        }
    }
}
