using System;

namespace PantheonApi.Data.DbModels.RC
{
    public class tRA_CashRegItem_Sync
    {
        public int site_id { get; set; }
        public int journal_id { get; set; }
        public DateTime end_uts { get; set; }
        public int payment_type_id { get; set; }
        public string payment_type_code { get; set; }
        public float total_amount { get; set; }
        public int anJournalNum { get; set; }
    }
}
