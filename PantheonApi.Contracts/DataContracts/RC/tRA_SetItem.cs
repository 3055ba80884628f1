/*
 * Defines the shapes used to transfer items. A serializable base carries only the code, and a full
 * item contract extends it. A batch type bundles items with deleted codes and code changes. A
 * separate tHE_SetItem contract carries a ReferredId, which its Validate extension checks. The
 * base type alone is enough to name an item to delete.
 */
namespace PantheonApi.Contracts.DataContracts.RC;

using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

/// <summary>
/// Under DataContract serialization only members marked DataMember are written, so derived
/// contracts serialize code through this base.
/// </summary>
[DataContract()]
public class tRA_SetItem_Base_DestinationContract
{    
    [DataMember] 
    public string code { get; set; }
}

[DataContract()]
public class tRA_SetItem_DestinationContract : tRA_SetItem_Base_DestinationContract
{
    [DataMember()]
    public int? picture_id { get; set; }
    [DataMember()]
    public string upc_code { get; set; }
    [DataMember()]
    public string name { get; set; }
    [DataMember()]
    public float price { get; set; }
    [DataMember()]
    public float price_with_tax { get; set; }
    [DataMember()]
    public float price_fee { get; set; }
    [DataMember()]
    public float? price_commission { get; set; }
    [DataMember()]
    public float? min_stock { get; set; }
    [DataMember()]
    public int? setItemtype_id { get; set; }
    [DataMember()]
    public float default_quantity { get; set; }
    [DataMember()]
    public DateTime? system_version_uts { get; set; }
    [DataMember()]
    public string is_whole { get; set; }
    [DataMember()]
    public string is_for_sale { get; set; }
    [DataMember()]
    public string is_active { get; set; }
    [DataMember()]
    public int site_id { get; set; }
    [DataMember()]
    public string is_scale { get; set; }
    [DataMember()]
    public decimal? anprice { get; set; }
    [DataMember()]
    public string tHE_SetItem_acUm { get; set; }
    [DataMember()]
    public string tHE_SetItem_acSetOfItem { get; set; }
    [DataMember()]
    public string tHE_SetItem_acClassif { get; set; }
    [DataMember()]
    public string acVatCode { get; set; }
    [DataMember()]
    public decimal anVat { get; set; }
    [DataMember()]
    public int anQId { get; set; }
    /// <summary>
    /// These id fields have no DataMember attribute, so DataContract serialization leaves them out.
    /// </summary>
    public int RcId { get; set; }
    public int PantheonId { get; set; }
    public int RcMeasurementUnitId { get; set; }
    public int RcTaxGroupId { get; set; }
    public int RcTypeId { get; set; }
    public int RcCategoryId { get; set; }
    public int PaMeasurementUnitId { get; set; }
    public int PaTypeId { get; set; }
    public int PaCategoryId { get; set; }
}

/// <summary>
/// Batch of item changes: Items holds full records, DeletedItemCodes holds code-only entries, and
/// ChangedItemCodes pairs old codes with new ones.
/// </summary>
public class tRA_ItemsWithDeletes_DestinationContract
{
    public IEnumerable<tRA_SetItem_DestinationContract> Items { get; set; }
    public IEnumerable<tRA_SetItem_Base_DestinationContract> DeletedItemCodes { get; set; }
    public IEnumerable<CodeChanges> ChangedItemCodes { get; set; }
}

/// <summary>
/// Item record read by its Validate extension, which requires name, code, is_active,
/// system_version_uts and a nonzero ReferredId, and limits acVatCode to 2 characters. It repeats
/// the transfer item's fields but adds ReferredId and lacks the measurement unit, tax group, type
/// and category ids.
/// </summary>
public class tHE_SetItem_DestinationContract
{
    public string code { get; set; }
    public int? picture_id { get; set; }
    public string upc_code { get; set; }
    public string name { get; set; }
    public float price { get; set; }
    public float price_with_tax { get; set; }
    public float price_fee { get; set; }
    public float? price_commission { get; set; }
    public float? min_stock { get; set; }
    public int? setItemtype_id { get; set; }
    public float default_quantity { get; set; }
    public DateTime? system_version_uts { get; set; }
    public string is_whole { get; set; }
    public string is_for_sale { get; set; }
    public string is_active { get; set; }
    public string is_scale { get; set; }
    public int site_id { get; set; }
    public decimal? anprice { get; set; }
    public string tHE_SetItem_acUm { get; set; }
    public string tHE_SetItem_acSetOfItem { get; set; }
    public string tHE_SetItem_acClassif { get; set; }
    public string acVatCode { get; set; }
    public decimal anVat { get; set; }
    /// <summary>
    /// Validate treats this field as unset when it is 0.
    /// </summary>
    public int ReferredId { get; set; }

    public int anQId { get; set; }
    public int RcId { get; set; }
    public int PantheonId { get; set; }
}
