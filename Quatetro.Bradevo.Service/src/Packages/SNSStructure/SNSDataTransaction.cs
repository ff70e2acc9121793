/*
 * One closed sales transaction with its line items, serialized inside SNSEventTransactionsClosed.
 * The line items live in an internal list that XmlSerializer does not see, and are exposed to it
 * through an array property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSDataTransaction.
    /// </summary>
    public class SNSDataTransaction : SNSPackageItem
    {
        [XmlElement("LineItems", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SNSDataLineItem[] LineItemsArray
        {
            get { return LineItems.ToArray(); }
            set { if (value != null) LineItems.AddRange(value); }
        }
        internal List<SNSDataLineItem> LineItems;

        [XmlElement("TransactionID")]
        public int TransactionID { get; set; }

        [XmlElement("DateClosed")]
        public DateTime DateClosed { get; set; }

        [XmlElement("Terminal")]
        public string Terminal { get; set; }

        [XmlElement("PersonOpened")]
        public string PersonOpened { get; set; }

        [XmlElement("AmountTax")]
        public double AmountTax { get; set; }

        [XmlElement("AmountSales")]
        public double AmountSales { get; set; }

        public SNSDataTransaction()
        {
            LineItems = new List<SNSDataLineItem>();
            TransactionID = 0;
            // Stays DateTime.MinValue until set.
            DateClosed = new DateTime();
            Terminal = "";
            PersonOpened = "";
            AmountTax = 0;
            AmountSales = 0;
        }

        public void AddLineItems(SNSDataLineItem ItemToAdd)
        {
            if (LineItems != null)
                LineItems.Add(ItemToAdd);
        }

        public void RemoveLineItems(SNSDataLineItem ItemToRemove)
        {
            if (LineItems != null)
                LineItems.Remove(ItemToRemove);
        }
    }
}
