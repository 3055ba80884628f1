/*
 * Carries a site and journal id, the journal's EndUts, a payment type id and code, and a float
 * TotalAmount.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class Rc_tRA_CashRegItem
    {
        public int SiteId { get; set; }

        public int JournalId { get; set; }

        public DateTime EndUts { get; set; }

        public int PaymentTypeId { get; set; }

        public string PaymentTypeCode { get; set; }

        public float TotalAmount { get; set; }
    }
}
