/*
 * Maps tRA_SetSubj partner rows for a site, holding identification, address, contact, role flags,
 * version stamps and the matching PantheonId and country id.
 */
using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SetSubj")]
    public class tRA_SetSubj
    {
        public int partner_id { get; set; }
        public string partner_uid { get; set; }
        public int site_id { get; set; }
        public string oib { get; set; }
        public string name { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string street { get; set; }
        public string street_num { get; set; }
        public string zip_code { get; set; }
        public string town { get; set; }
        public string region { get; set; }
        /// <summary>
        /// is_vat and is_active are kept as strings rather than booleans, so whatever the column
        /// stores passes through unchanged.
        /// </summary>
        public string is_vat { get; set; }
        public float? margin { get; set; }
        public DateTime version_uts { get; set; }
        public string code { get; set; }
        public string is_active { get; set; }
        public string email { get; set; }
        public string acBuyer { get; set; }
        public string acSupplier { get; set; }
        public string acWarehouse { get; set; }
        public string acDept { get; set; }
        public DateTime system_version_uts { get; set; }
        public int PantheonId { get; set; }
        /// <summary>
        /// Has the same name and type as tRA_SetCountry.anCountryId.
        /// </summary>
        public int anCountryId { get; set; }
    }
}
