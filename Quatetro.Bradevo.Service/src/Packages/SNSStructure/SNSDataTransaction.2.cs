/*
 * Describes one closed sale: ID, close time, terminal, the person who opened it, tax and sales
 * amounts, plus its line items. The items live in the internal LineItems list, which the
 * serializer ignores, and reach XML only through LineItemsArray; SNSEventTransactionsClosed groups
 * several transactions the same way.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSDataTransaction 
        : SNSPackageItem
    {
        [XmlElement(ElementName = "LineItems", Form = XmlSchemaForm.Unqualified)]
        public SNSDataLineItem[] LineItemsArray
        {
            // Returns a new array on each read, so changes made to that array do not reach
            // LineItems.
            get { return LineItems.ToArray(); }
            set
            {
                // Assigning appends to the existing list instead of replacing it, and null is
                // ignored; the deserializer's assignment therefore lands in the list the
                // constructor created.
                if (value != null)
                {
                    LineItems.AddRange(value);
                }
            }
        }

        internal List<SNSDataLineItem> LineItems;

        [XmlElement(ElementName = "TransactionID")]
        public int TransactionID { get; set; }

        [XmlElement(ElementName = "DateClosed")]
        public System.DateTime DateClosed { get; set; }

        [XmlElement(ElementName = "Terminal")]
        public string Terminal { get; set; }

        [XmlElement(ElementName = "PersonOpened")]
        public string PersonOpened { get; set; }

        [XmlElement(ElementName = "AmountTax")]
        public double AmountTax { get; set; }

        [XmlElement(ElementName = "AmountSales")]
        public double AmountSales { get; set; }
        
        public SNSDataTransaction()
          : base()
        {
            LineItems = new List<SNSDataLineItem>();
            TransactionID = 0;
            // new DateTime() equals DateTime.MinValue, which stays the close time until one is
            // set.
            DateClosed = new System.DateTime();
            Terminal = "";
            PersonOpened = "";
            AmountTax = 0;
            AmountSales = 0;
        }

        public void AddLineItems(SNSDataLineItem ItemToAdd)
        {
            if (LineItems != null)
            {
                LineItems.Add(ItemToAdd);
            }
        }

        /// <summary>
        /// List.Remove drops only the first matching entry and does nothing when the item is
        /// absent.
        /// </summary>
        public void RemoveLineItems(SNSDataLineItem ItemToRemove)
        {
            if (LineItems != null)
            {
                LineItems.Remove(ItemToRemove);
            }
        }
    }
}
