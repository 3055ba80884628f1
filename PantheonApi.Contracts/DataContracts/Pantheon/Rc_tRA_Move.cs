/*
 * Holds one invoice: totals, ZkiCode and JirCode, invoice and version times, subject and document
 * codes, a cancel flag, items and payments, plus Pantheon subject id and code. Amounts are
 * single-precision floats, about seven significant digits.
 */
using System;
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class Rc_tRA_Move
    {
        public int InvoiceId { get; set; }

        public string InvoiceRef { get; set; }

        public float TotalAmount { get; set; }

        public float TotalTax { get; set; }

        public float TotalAmountWithTax { get; set; }

        public string ZkiCode { get; set; }

        public string JirCode { get; set; }

        public DateTime InvoiceUts { get; set; }

        public DateTime VersionUts { get; set; }

        public string SubjectCode { get; set; }

        public string AcDocType { get; set; }

        public string AcType { get; set; }

        public bool IsCancelled { get; set; }

        public int? CancelledByInvoiceId { get; set; }

        /// <summary>
        /// Typed as Rc_tRA_Move itself, so one invoice can hold the one that cancelled it, and a
        /// serializer following this link walks the whole chain.
        /// </summary>
        public Rc_tRA_Move CancelledByInvoice { get; set; }

        public IEnumerable<Rc_tRA_MoveItem> Items { get; set; }

        public IEnumerable<Rc_tRA_MoveCash> Payments { get; set; }

        public int PantheonSubjectId { get; set; }

        public string PantheonSubjectCode { get; set; }
    }
}
