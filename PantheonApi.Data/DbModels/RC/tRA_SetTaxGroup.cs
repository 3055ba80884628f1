/*
 * Maps tRA_SetTaxGroup rows and carries the group's taxes as an in-memory list of tRA_SetTax
 * objects.
 */
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SetTaxGroup")]
    public class tRA_SetTaxGroup
    {
        /// <summary>
        /// Taxes starts empty, so a new group can take Add calls at once.
        /// </summary>
        public tRA_SetTaxGroup()
        {       
            Taxes = new List<tRA_SetTax>();
        }

        public int tax_group_id { get; set; }
        public string tax_group_uid { get; set; }
        public string tax_group_ref { get; set; }
        public int site_id { get; set; }
        public string is_active { get; set; }
        public DateTime version_uts { get; set; }
        public string code { get; set; }
        public string pantheon_code { get; set; }
        public DateTime? system_version_uts { get; set; }
        public float? factor { get; set; }
        public List<tRA_SetTax> Taxes { get; set; }
    }
}
