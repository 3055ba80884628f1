using System;

namespace PantheonApi.Data.DbModels.RC
{
    public class tRA_Move_Base_Sync
    {
        public int invoice_id { get; set; }
        public DateTime invoice_uts { get; set; }
        public string acDocType { get; set; }
        public string invoice_ref { get; set; }
        public int? journal_id { get; set; }
    }

    public class tRA_Move_Sync : tRA_Move_Base_Sync
    {
        public float total_amount { get; set; }
        public float total_tax { get; set; }
        public float total_amount_with_tax { get; set; }
        public string subject_code { get; set; }
        public int? RcSubjectId { get; set; }
        public string zki_code { get; set; }
        public string jir_code { get; set; }
        public DateTime version_uts { get; set; }
        public int? canceled_by_invoice_id { get; set; }
        public string is_canceled { get; set; }
        public string acType { get; set; }
        public tRA_Move_Sync CancelledByInvoice { get; set; }
    }
}
