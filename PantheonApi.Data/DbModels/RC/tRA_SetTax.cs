/*
 * Maps tRA_SetTax rows for a site, with a code, a Pantheon code, current and old factors and
 * version stamps, plus an in-memory list of related tax group ids.
 */
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SetTax")]
    public class tRA_SetTax
    {
        /// <summary>
        /// Starts the list empty, so code can add to TaxGroupIds on a new instance without a null
        /// check.
        /// </summary>
        public tRA_SetTax()
        {
            TaxGroupIds = new List<int>();
        }
        public List<int> TaxGroupIds { get; set; }

        public int tax_id { get; set; }
        public string tax_uid { get; set; }
        public string tax_ref { get; set; }
        public int site_id { get; set; }
        public float? factor_old { get; set; }
        public string tax_type { get; set; }
        public DateTime system_version_uts { get; set; }
        public DateTime version_uts { get; set; }
        public string code { get; set; }
        public string pantheon_code { get; set; }
        public float factor { get; set; }
    }
}
