/*
 * One payment line of an invoice: a float Amount, the payment type by id and code, and a second id
 * and code pair prefixed Pantheon.
 */
namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class Rc_tRA_MoveCash
    {
        public int InvoicePaymentTypeId { get; set; }

        public int InvoiceId { get; set; }

        public float Amount { get; set; }

        public int PaymentTypeId { get; set; }

        public string PaymentTypeCode { get; set; }

        public int PantheonPaymentTypeId { get; set; }

        public string PantheonPaymentTypeCode { get; set; }
    }
}
