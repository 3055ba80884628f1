namespace PantheonApi.Data.DbModels.RC
{
    public class tRA_MoveCash_Sync
    {
        public int invoice_payment_type_id { get; set; }
        public int invoice_id { get; set; }
        public float amount { get; set; }
        public float? return_amount { get; set; }
        public int payment_type_id { get; set; }
        public int RcPaymentTypeId { get; set; }
        public string payment_type_code { get; set; }
    }
}
