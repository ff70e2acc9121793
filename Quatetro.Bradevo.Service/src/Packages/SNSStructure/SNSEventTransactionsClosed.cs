/*
 * Event wrapping a batch of closed transactions. They are kept in an internal list and exposed to
 * XmlSerializer through an array property, with each transaction written as a repeated,
 * unqualified Transactions element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSEventTransactionsClosed.
    /// </summary>
    public class SNSEventTransactionsClosed : SNSPackageItem
    {
        [XmlElement("Transactions", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SNSDataTransaction[] TransactionsArray
        {
            // As with line items, reading copies the list and assigning appends to it, so
            // deserializing fills the empty list created by the constructor.
            get { return Transactions.ToArray(); }
            set { if (value != null) Transactions.AddRange(value); }
        }
        internal List<SNSDataTransaction> Transactions;

        public SNSEventTransactionsClosed()
        {
            Transactions = new List<SNSDataTransaction>();
        }

        public void AddTransactions(SNSDataTransaction ItemToAdd)
        {
            if (Transactions != null)
                Transactions.Add(ItemToAdd);
        }

        public void RemoveTransactions(SNSDataTransaction ItemToRemove)
        {
            if (Transactions != null)
                Transactions.Remove(ItemToRemove);
        }
    }
}
