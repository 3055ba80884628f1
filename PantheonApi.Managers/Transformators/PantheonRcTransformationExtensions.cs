/*
 * Extension methods that project Pantheon database rows into RC destination contracts, plus one
 * reverse mapping for measurement units. Each method materializes its result with ToList or an
 * explicit list, so the source collection is enumerated once, eagerly, when the method is called.
 * Yes/no flags stored as "T" or "Y" in any case become "Y", and every other value becomes "N".
 * adTimeChg is carried into the contract's version timestamp so RC can tell which rows changed.
 */
using System.Collections.Generic;
using System.Linq;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Data.DbModels.Pantheon;

namespace PantheonApi.Managers.Transformators
{
    public static class PantheonRcTransformationExtensions
    {
        public static IEnumerable<tRA_SetItemType_DestinationContract> Transform(
                    this IEnumerable<tHE_SetItemType_Db> collection)
        {
            return collection
                .Select(dbItemType => new tRA_SetItemType_DestinationContract
                {
                    acName = dbItemType.acName,
                    acSetOfItem = dbItemType.acSetOfItem,
                    acType = string.IsNullOrWhiteSpace(dbItemType.acType) ? "B" : dbItemType.acType,
                    system_version_uts = dbItemType.adTimeChg,
                    anQId = dbItemType.anQId
                }).ToList();
        }

        public static IEnumerable<tRA_SetItem_DestinationContract> Transform(
            this IEnumerable<tHE_SetItem_Db> collection)
        {
            return collection
                .Select(dbItem => new tRA_SetItem_DestinationContract
                {
                    anprice = null,
                    code = dbItem.acIdent,
                    default_quantity = 1,
                    is_active = ((dbItem.acActive.ToUpper() == "T") || (dbItem.acActive.ToUpper() == "Y")) ? "Y" : "N",
                    is_for_sale = "Y",
                    is_scale = "N",
                    is_whole = "1",
                    min_stock = (float)dbItem.anMinStock,
                    name = dbItem.acName,
                    picture_id = null,
                    price = dbItem.anRTPrice,
                    price_commission = null,
                    price_fee = (float)(dbItem.priceFee ?? 0),
                    price_with_tax = (float)dbItem.anSalePrice,
                    setItemtype_id = 1,
                    site_id = 1,
                    upc_code = dbItem.tHE_SetItemExtItemSubj_acCode,
                    system_version_uts = dbItem.adTimeChg,
                    // extended
                    tHE_SetItem_acUm = dbItem.acUm,
                    tHE_SetItem_acClassif = dbItem.acClassif,
                    tHE_SetItem_acSetOfItem = dbItem.acSetOfItem,
                    acVatCode = dbItem.acVATCode,
                    anVat = dbItem.anVAT / 100,
                    anQId = dbItem.anQId
                })
                .ToList();
        }

        public static IEnumerable<tRA_SetProdSt_DestinationContract> Transform(
            this IEnumerable<tHE_SetProdSt_Db> collection)
        {
            // Maps component rows one to one, carrying the parent ident, child ident, quantity and
            // unit without any conversion.
            return collection
                .Select(itemPart => new tRA_SetProdSt_DestinationContract
                {
                    quantity = itemPart.anQty,
                    tHE_SetProdSt_acIdent = itemPart.acIdent,
                    tHE_SetProdSt_acIdentChild = itemPart.acIdentChild,
                    tHE_SetUm_acUm = itemPart.acUm
                }).ToList();
        }

        public static IEnumerable<tRA_SetUm_DestinationContract> Transform(this IEnumerable<tHE_SetUm_Db> collection)
        {
            return collection
                .Select(measurementUnit => new tRA_SetUm_DestinationContract
                {
                    code = measurementUnit.acUM,
                    name = measurementUnit.acName,
                    system_version_uts = measurementUnit.adTimeChg,
                    anQId = measurementUnit.anQId
                }).ToList();
        }

        /// <summary>
        /// Reverse of the unit mapping. anQId is not copied, so the produced rows keep that
        /// property's default value.
        /// </summary>
        public static IEnumerable<tHE_SetUm_Db> TransformToPantheonFormat(this IEnumerable<tRA_SetUm_DestinationContract> collection)
        {
            return collection
                .Select(measurementUnit => new tHE_SetUm_Db
                {
                    acUM = measurementUnit.code,
                    acName = measurementUnit.name,
                    adTimeChg = measurementUnit.system_version_uts
                }).ToList();

        }

        public static IEnumerable<tRA_SetTax_DestinationContract> Transform(this IEnumerable<tHE_SetTax_Db> collection)
        {
            return collection
                .Select(tax => new tRA_SetTax_DestinationContract
                {
                    code = tax.acVATCode,
                    tax_ref = tax.acName,
                    factor = tax.anVAT / 100,
                    system_version_uts = tax.adTimeChg,
                    anQId = tax.anQId
                }).ToList();
        }

        public static IEnumerable<tRA_SetItemCateg_DestinationContract> TransformToRaContract(
            this IEnumerable<tHE_SetItemCateg_Db> collection)
        {
            return collection
                .Select(itemCategory => new tRA_SetItemCateg_DestinationContract
                {
                    code = itemCategory.acClassif.Trim(),
                    acName = itemCategory.acName,
                    system_version_uts = itemCategory.adTimeChg,
                    anQId = itemCategory.anQId
                }).ToList();
        }

        public static IEnumerable<tRA_SetPayMet_DestinationContract> Transform(
            this IEnumerable<tHE_SetPayMet_Db> collection)
        {
            return collection
                .Select(paymentMethod => new tRA_SetPayMet_DestinationContract
                {
                    code = paymentMethod.acPayMethod,
                    name = paymentMethod.acName,
                    payment_method = paymentMethod.acFiscalGroup,
                    system_version_uts = paymentMethod.adTimeChg,
                    anQId = paymentMethod.anQId
                }).ToList();
        }

        /// <summary>
        /// Uses a loop rather than Select because oib, oib_prefix and is_vat are worked out per
        /// subject before the contract is built.
        /// </summary>
        public static IEnumerable<tRA_SetSubj_DestinationContract> TransformToRaContracts(
            this IEnumerable<tHE_SetSubj_Db> collection)
        {
            var temp = new List<tRA_SetSubj_DestinationContract>();

            foreach (var s in collection)
            {
                string oib = null;
                string oib_prefix = null;
                // is_vat stays "N" whenever acCode is null or blank, even if a VAT prefix is
                // present, and oib then stays null.
                string isVat = "N";

                if (s.acCode != null && s.acCode.Trim() != "")
                {
                    // With prefix " AB" and code "123 ", oib becomes "AB123", oib_prefix "AB" and
                    // is_vat "Y"; without a prefix oib is just "123".
                    if (s.acVatCodePrefix != null && s.acVatCodePrefix.Trim() != "")
                    {
                        oib_prefix = s.acVatCodePrefix.Trim();
                        oib = s.acVatCodePrefix.Trim() + s.acCode.Trim();
                        isVat = "Y";
                    }
                    else
                    {
                        oib = s.acCode.Trim();
                        isVat = "N";
                    }
                }

                var subj = new tRA_SetSubj_DestinationContract
                {
                    acBuyer = s.acBuyer.ToUpper() == "T" || s.acBuyer.ToUpper() == "Y" ? "Y" : "N",
                    acDept = s.acDept.ToUpper() == "T" || s.acDept.ToUpper() == "Y" ? "Y" : "N",
                    acName = string.IsNullOrWhiteSpace(s.acName2) ? s.acSubject.TrimEnd() : s.acName2,
                    acSupplier = s.acSupplier.ToUpper() == "T" || s.acSupplier.ToUpper() == "Y" ? "Y" : "N",
                    acWarehouse = s.acWarehouse.ToUpper() == "T" || s.acWarehouse.ToUpper() == "Y" ? "Y" : "N",
                    code = s.acSubject.TrimEnd(),
                    is_active = s.acActive.ToUpper() == "T" || s.acActive.ToUpper() == "Y" ? "Y" : "N",
                    is_vat = isVat,
                    oib = oib,
                    street = s.acAddress,
                    system_version_uts = s.adTimeChg,
                    anQId = s.anQId,
                    town = s.acTownName,
                    zip_code = s.acPost.TrimEnd(),
                    oib_prefix = oib_prefix,
                    countryISOCode = (s.acISOCode ?? "").TrimEnd()
                };


                temp.Add(subj);
            }

            return temp;
        }

        /// <summary>
        /// Stock rows put adTimeChg into version_uts rather than system_version_uts, and the
        /// quantity passes through unchanged.
        /// </summary>
        public static IEnumerable<tRA_Stock_DestinationContract> Transform(this IEnumerable<tHE_Stock_Db> collection)
        {
            return collection
                .Select(stock => new tRA_Stock_DestinationContract
                {
                    quantity = stock.anStock,
                    tHE_Stock_acIdent = stock.acIdent,
                    tHE_Stock_acWarehouse = stock.acWarehouse,
                    version_uts = stock.adTimeChg
                }).ToList();
        }
    }
}
