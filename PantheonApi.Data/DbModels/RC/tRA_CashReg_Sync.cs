using System;
using System.Collections.Generic;

namespace PantheonApi.Data.DbModels.RC
{
    public class tRA_CashReg_Sync
    {
        public int journal_id { get; set; }
        public string acDocType { get; set; }
        public DateTime end_uts { get; set; }
        public float total_revenue { get; set; }
        public int anJournalNum { get; set; }
        public IEnumerable<tRA_Move_Base_Sync> Invoices { get; set; }
    }
}
