/*
 * Checks a batch of item destination contracts for missing fields and unmapped VAT codes. Each
 * failing item's code goes into one list per kind of fault, and items with no faults are kept in
 * ValidItems. Validate builds and returns a fresh result instead of filling the instance it is
 * called on, so callers use its return value. MergeValidationResults folds another result's code
 * lists and HasErrors flag into this one, AddError records per-item failures, and GetErrorMessages
 * turns everything collected into readable lines.
 */
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.RaClientServices;
using PantheonApi.Data.Repositories.RcRepositories;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace PantheonApi.Managers.RC.Processors
{
    public class PantheonItemListTransferValidationResult
    {
        /// <summary>
        /// Each message is a prefix: GetErrorMessages appends the comma-joined codes right after
        /// the colon, with no space between.
        /// </summary>
        public const string NoTypeErrorMessage = "Item codes without types:";
        public const string NoVatErrorMessage = "Item codes without VAT:";
        public const string NoCategoryErrorMessage = "Item codes without categories:";
        public const string NoMeasurementUnitErrorMessage = "Item codes without measurement units:";
        public const string InvalidCodeErrorMessage = "Invalid item codes:";
        public const string ItemCodesWithUnmappedTaxesErrorMessage = "Item codes with unmapped taxes:";

        public PantheonItemListTransferValidationResult()
        {
            ValidItems = new List<tRA_SetItem_DestinationContract>();
            InvalidCodesCodes = new List<string>();
            NoCategoryCodes = new List<string>();
            NoMeasurementUnitsCodes = new List<string>();
            NoTypeCodes = new List<string>();
            NoVatCodes = new List<string>();
            ItemCodesWithUnmappedTaxes = new List<string>();
            ItemErrors = new List<ValidationResultData>();
        }

        /// <summary>
        /// Appends the other result's six code lists and ORs the flags, so once either side has
        /// errors the merged result keeps HasErrors true; ValidItems and ItemErrors are not carried
        /// over.
        /// </summary>
        public void MergeValidationResults(PantheonItemListTransferValidationResult result)
        {
            InvalidCodesCodes.AddRange(result.InvalidCodesCodes);
            NoCategoryCodes.AddRange(result.NoCategoryCodes);
            NoMeasurementUnitsCodes.AddRange(result.NoMeasurementUnitsCodes);
            NoTypeCodes.AddRange(result.NoTypeCodes);
            NoVatCodes.AddRange(result.NoVatCodes);
            ItemCodesWithUnmappedTaxes.AddRange(result.ItemCodesWithUnmappedTaxes);
            HasErrors = HasErrors || result.HasErrors;
        }

        public async Task<PantheonItemListTransferValidationResult> Validate(string encryptedPantheonConnectionString, int masterSiteId, int build, int revision,
            IEnumerable<tRA_SetItem_DestinationContract> items,
            RcApiClient apiClient, RcDataMappingRepository dataMappingRepository)
        {
            // Each distinct VAT code is looked up once, and the mapping is keyed by Pantheon code,
            // so ToDictionary needs every pantheon_code to appear only once.
            var vatCodesToValidate = items.Select(i => i.acVatCode).Distinct().ToArray();

            var taxesMapping = (await dataMappingRepository.GetTaxesMapping(vatCodesToValidate, null, null, true, false))
                .ToDictionary(m => m.pantheon_code, m => m.tax_group_id);

            var res = new PantheonItemListTransferValidationResult();
            foreach (var item in items)
            {
                var itemHasErrors = false;

                // An item without a usable code is labelled with its anQId, and every other list
                // records that same label for the item; for example anQId 42 gives "unknown,
                // anQId:42".
                var code = item.code;
                if (string.IsNullOrWhiteSpace(item.code))
                {
                    code = "unknown, anQId:" + item.anQId;
                    res.InvalidCodesCodes.Add(code);
                    itemHasErrors = true;
                }
                // The checks are independent, so one item can land in several lists; for example
                // code X1 with a blank unit and a VAT code missing from the mapping goes into both
                // NoMeasurementUnitsCodes and ItemCodesWithUnmappedTaxes.
                if (string.IsNullOrWhiteSpace(item.tHE_SetItem_acUm))
                {
                    res.NoMeasurementUnitsCodes.Add(code);
                    itemHasErrors = true;
                }
                if (string.IsNullOrWhiteSpace(item.tHE_SetItem_acClassif))
                {
                    res.NoCategoryCodes.Add(code);
                    itemHasErrors = true;
                }
                if (string.IsNullOrWhiteSpace(item.tHE_SetItem_acSetOfItem))
                {
                    res.NoTypeCodes.Add(code);
                    itemHasErrors = true;
                }
                // The mapping lookup runs only when a VAT code is present, so a blank VAT code is
                // reported as missing and never also as unmapped.
                if (string.IsNullOrWhiteSpace(item.acVatCode))
                {
                    res.NoVatCodes.Add(code);
                    itemHasErrors = true;
                }
                else if (!taxesMapping.ContainsKey(item.acVatCode))
                {
                    res.ItemCodesWithUnmappedTaxes.Add(code);
                    itemHasErrors = true;
                }

                // HasErrors only ever moves to true here, so one faulty item marks the whole
                // result while passing items are still kept.
                if (itemHasErrors)
                    res.HasErrors = true;

                if (!itemHasErrors)
                    res.ValidItems.Add(item);
            }

            return res;
        }

        public bool HasErrors { get; set; }
        public List<string> NoTypeCodes { get; set; }
        public List<string> NoVatCodes { get; set; }
        public List<string> NoCategoryCodes { get; set; }
        public List<string> NoMeasurementUnitsCodes { get; set; }
        public List<string> InvalidCodesCodes { get; set; }
        public List<string> ItemCodesWithUnmappedTaxes { get; set; }
        public List<tRA_SetItem_DestinationContract> ValidItems { get; set; }
        public List<ValidationResultData> ItemErrors { get; set; }

        /// <summary>
        /// Adding an entry always sets HasErrors, even when the entry's own HasError is false.
        /// </summary>
        public void AddError(ValidationResultData itemError)
        {
            ItemErrors.Add(itemError);
            HasErrors = true;
        }

        /// <summary>
        /// Emits one line per non-empty list in a fixed order, with ItemErrors placed between the
        /// unmapped-tax and category lines and only those with HasError set; a clean result yields
        /// an empty list. For example NoTypeCodes A and B give "Item codes without types:A,B".
        /// </summary>
        internal List<string> GetErrorMessages()
        {
            var resultErrors = new List<string>();

            if (NoTypeCodes.Any())
                resultErrors.Add(NoTypeErrorMessage + string.Join(",", NoTypeCodes));

            if (InvalidCodesCodes.Any())
                resultErrors.Add(InvalidCodeErrorMessage + string.Join(",", InvalidCodesCodes));

            if (ItemCodesWithUnmappedTaxes.Any())
                resultErrors.Add(ItemCodesWithUnmappedTaxesErrorMessage + string.Join(",", ItemCodesWithUnmappedTaxes));

            foreach (var itemError in ItemErrors)
                if (itemError.HasError)
                    resultErrors.Add("Errored item with code:" + itemError.PantheonCode + ", " + string.Join(",", itemError.ErrorMessages));

            if (NoCategoryCodes.Any())
                resultErrors.Add(NoCategoryErrorMessage + string.Join(",", NoCategoryCodes));

            if (NoMeasurementUnitsCodes.Any())
                resultErrors.Add(NoMeasurementUnitErrorMessage + string.Join(",", NoMeasurementUnitsCodes));

            if (NoVatCodes.Any())
                resultErrors.Add(NoVatErrorMessage + string.Join(",", NoVatCodes));

            return resultErrors;
        }
    }
}
