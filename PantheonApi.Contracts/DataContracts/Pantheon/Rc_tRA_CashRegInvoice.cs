/*
 * Lists one invoice of a journal by id, reference string, timestamp and AcDocType.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class Rc_tRA_CashRegInvoice
    {
        public int InvoiceId { get; set; }

        public string InvoiceRef { get; set; }

        public DateTime InvoiceUts { get; set; }

        public string AcDocType { get; set; }
    }
}
