/*
 * Groups a journal's header fields, JournalId, JournalNum, AcDocType, EndUts and a float
 * TotalRevenue, with its Rc_tRA_CashRegInvoice and Rc_tRA_CashRegItem sequences.
 */
using System;
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class Rc_tRA_CashReg
    {
        public int JournalId { get; set; }

        public int JournalNum { get; set; }

        public string AcDocType { get; set; }

        public DateTime EndUts { get; set; }

        public float TotalRevenue { get; set; }

        public IEnumerable<Rc_tRA_CashRegInvoice> Invoices { get; set; }

        public IEnumerable<Rc_tRA_CashRegItem> Items { get; set; }
    }
}
