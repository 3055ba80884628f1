/*
 * Links an acIdent and an acSubject with type, code, name and acDefault strings. Insert and change
 * times and user numbers are nullable, so null means unset, while anQId defaults to 0.
 */
using System;

namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_SetItemExtItemSubj
    {
        public string acIdent { get; set; }
        public string acSubject { get; set; }
        public string acType { get; set; }
        public string acCode { get; set; }
        public string acName { get; set; }
        public System.Nullable<System.DateTime> adTimeIns { get; set; }
        public Nullable<int> anUserIns { get; set; }
        public System.Nullable<System.DateTime> adTimeChg { get; set; }
        public Nullable<int> anUserChg { get; set; }
        public int anQId { get; set; }
        public string acDefault { get; set; }
    }
}
