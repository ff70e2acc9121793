/*
 * One sales line inside SNSDataTransaction, with its amounts held as doubles.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSDataLineItem.
    /// </summary>
    public class SNSDataLineItem : SNSPackageItem
    {
        [XmlElement("Lane")]
        public int Lane { get; set; }

        [XmlElement("EnterpriseControllerIdentifier")]
        public string EnterpriseControllerIdentifier { get; set; }

        /// <summary>
        /// AmountTotal is stored separately, and nothing here computes it from AmountUnit and
        /// Quantity, so it holds whatever the sender sets.
        /// </summary>
        [XmlElement("AmountUnit")]
        public double AmountUnit { get; set; }

        [XmlElement("Quantity")]
        public double Quantity { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("AmountTotal")]
        public double AmountTotal { get; set; }

        public SNSDataLineItem()
        {
            Lane = -1; //Valor usado como no valor. Nunca pode ser "-1" em outros termos
            EnterpriseControllerIdentifier = "";
            AmountUnit = 0;
            Quantity = 0;
            Name = "";
            AmountTotal = 0;
        }
    }
}
