/*
 * String fields about one acSubject, including address, post, town and country values, with a
 * nullable change time and anQId. acActive is a string, not a bool, so its values carry no meaning
 * here.
 */
using System;

namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_SetSubj_Db
    {
        public string acSubject { get; set; }
        public string acBuyer { get; set; }
        public string acSupplier { get; set; }
        public string acWarehouse { get; set; }
        public string acDept { get; set; }
        public string acName2 { get; set; }
        public string acCode { get; set; }
        public string acAddress { get; set; }
        public string acActive { get; set; }
        public Nullable<DateTime> adTimeChg { get; set; }
        public int anQId { get; set; }
        public string acVatCodePrefix { get; set; }
        public string acPost { get; set; }
        public string acTownName { get; set; }
        public string acCountry { get; set; }
        public string acISOCode { get; set; }
    }
}
