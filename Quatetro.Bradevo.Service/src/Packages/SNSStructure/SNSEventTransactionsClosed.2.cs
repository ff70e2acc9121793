/*
 * Groups closed SNSDataTransaction items the same way SNSDataTransaction groups its line items: an
 * internal list that the serializer ignores, exposed as "Transactions" elements through
 * TransactionsArray.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSEventTransactionsClosed 
        : SNSPackageItem
    {
        internal List<SNSDataTransaction> Transactions;
        [XmlElement(ElementName = "Transactions", Form = XmlSchemaForm.Unqualified)]
        public SNSDataTransaction[] TransactionsArray
        {
            // Reading returns a fresh array copy; writing appends non-null input instead of
            // replacing the list, so setting the property twice keeps both sets.
            get { return Transactions.ToArray(); }
            set
            {
                if (value != null)
                {
                    Transactions.AddRange(value);
                }
            }
        }

        public SNSEventTransactionsClosed()
          : base()
        {
            Transactions = new List<SNSDataTransaction>();
        }

        public void AddTransactions(SNSDataTransaction ItemToAdd)
        {
            if (Transactions != null)
            {
                Transactions.Add(ItemToAdd);
            }
        }

        public void RemoveTransactions(SNSDataTransaction ItemToRemove)
        {
            if (Transactions != null)
            {
                Transactions.Remove(ItemToRemove);
            }
        }
    }
}
