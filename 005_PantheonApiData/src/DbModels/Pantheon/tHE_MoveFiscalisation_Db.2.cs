using PantheonApi.Common;
using System;

namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_MoveFiscalisation_Db
    {
        public string acKey { get; set; }
        public string acDocType { get; set; }
        public System.Nullable<System.DateTime> adDate { get; set; }
        public string acReceiver { get; set; }
        public string acIssuer { get; set; }
        public string acDept { get; set; }
        public string acReceiverStock { get; set; }
        public string acIssuerStock { get; set; }
        public string acWayOfSale { get; set; }
        public System.Nullable<System.DateTime> adDateInv { get; set; }
        public string acPriceRate { get; set; }
        public int anDaysForPayment { get; set; }
        public System.Nullable<System.DateTime> adDateDue { get; set; }
        public System.Nullable<System.DateTime> adDateVAT { get; set; }
        public decimal anValue { get; set; }
        public decimal anVAT { get; set; }
        public decimal anVATIn { get; set; }
        public decimal anVATBase { get; set; }
        public decimal anDiscount { get; set; }
        public decimal anForPay { get; set; }
        public string acVerifiedPrices { get; set; }
        public decimal anCurrValue { get; set; }
        public decimal anFXRate { get; set; }
        public string acPosted { get; set; }
        public decimal anRoundItem { get; set; }
        public decimal anRoundValue { get; set; }
        public string acFiscSalesBookSetNo { get; set; }
        public string acFiscSalesBookSerNo { get; set; }
        public string acFiscSalesBookDocNo { get; set; }
        public decimal anRebate { get; set; }
        public decimal anTransport { get; set; }
        public decimal anDuty { get; set; }
        public float anDirectCost { get; set; }
        public decimal anIncTax { get; set; }
        public int anBnkAcctNo { get; set; }
        public decimal anRoundItemFC { get; set; }
        public decimal anRoundValueOC { get; set; }
        public decimal anRoundPrice { get; set; }
        public Nullable<int> anClerk { get; set; }
        public Nullable<int> anNoteClerk { get; set; }
        public string acCurrency { get; set; }
        public bool IsCancelled { get; set; }
        public string acWorkPlace { get; set; }
        public string acZIK { get; set; }
        public string acJIR { get; set; }
        public string acYearInv { get; set; }
    }

    public static class tHE_MoveFiscalisation_Db_Validator
    {
        public static ValidationResponse Validate(this tHE_MoveFiscalisation_Db cashRegister)
        {
            ValidationResponse r = new ValidationResponse();

            if (String.IsNullOrWhiteSpace(cashRegister.acKey))
            {
                r.AddError("acKey is not set.");
            }
            else if (cashRegister.acKey.Length > 13)
            {
                r.AddError($"acKey length is {cashRegister.acKey.Length}. Max length is 13.");
            }

            if (String.IsNullOrWhiteSpace(cashRegister.acWorkPlace))
            {
                r.AddError("acWorkPlace is not set.");
            }
            else if (cashRegister.acWorkPlace.Length > 20)
            {
                r.AddError($"acWorkPlace length is {cashRegister.acWorkPlace.Length}. Max length is 20.");
            }

            if (!String.IsNullOrWhiteSpace(cashRegister.acZIK) && cashRegister.acZIK.Length > 100)
            {
                r.AddError($"acZIK length is {cashRegister.acZIK.Length}. Max length is 100.");
            }
            if (!String.IsNullOrWhiteSpace(cashRegister.acJIR) && cashRegister.acJIR.Length > 100)
            {
                r.AddError($"acJIR length is {cashRegister.acJIR.Length}. Max length is 100.");
            }

            if (String.IsNullOrWhiteSpace(cashRegister.acDocType))
            {
                r.AddError("acDocType is not set.");
            }
            else if (cashRegister.acDocType.Length > 4)
            {
                r.AddError($"acDocType length is {cashRegister.acDocType.Length}. Max length is 4.");
            }

            if (String.IsNullOrWhiteSpace(cashRegister.acYearInv))
            {
                r.AddError("acYearInv is not set.");
            }
            else if (cashRegister.acYearInv.Length > 4)
            {
                r.AddError($"acYearInv length is {cashRegister.acYearInv.Length}. Max length is 4.");
            }

            return r;
        }
    }
}
