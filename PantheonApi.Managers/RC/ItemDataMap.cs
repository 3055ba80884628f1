/*
 * Holds one item's cross-reference between Pantheon and RC. It pairs the item's id on each side
 * with the codes of its unit, category, type and tax and the ids those codes map to in each
 * system.
 */
using System;
using PantheonApi.Data.DbModels.Pantheon;

namespace PantheonApi.Managers.RC
{
    public class ItemDataMap
    {
        public int PantheonId { get; set; }

        public int RcId { get; set; }

        public string PantheonCode { get; set; }

        public string UnitCode { get; set; }

        public string CategoryCode { get; set; }

        public string TypeCode { get; set; }

        public string TaxCode { get; set; }

        public int PantheonUnitId { get; set; }

        public int PantheonCategoryId { get; set; }

        public int PantheonTypeId { get; set; }

        public int PantheonTaxId { get; set; }

        public int RcUnitId { get; set; }

        public int RcCategoryId { get; set; }

        public int RcTypeId { get; set; }

        public int RcTaxId { get; set; }
    }
}
