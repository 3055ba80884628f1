/*
 * Declares the payment method transfer contracts and CodeChanges, which the item, item type,
 * subject, tax and measurement unit batches also use for code changes.
 */
namespace PantheonApi.Contracts.DataContracts.RC;

using System;
using System.Collections.Generic;

public class tRA_SetPayMet_Base_DestinationContract
{
    public string code { get; set; }
}

/// <summary>
/// Describes one key change from OldKey to NewKey, together with the anQId that goes with it.
/// </summary>
public class CodeChanges
{
    public string OldKey { get; set; }
    public string NewKey { get; set; }
    public int anQId { get; set; }
}

public class tRA_SetPayMet_DestinationContract : tRA_SetPayMet_Base_DestinationContract
{
    public string payment_method { get; set; }
    public string name { get; set; }
    public DateTime? system_version_uts { get; set; }
    public int anQId { get; set; }
    public int RcId { get; set; }
    public int PantheonId { get; set; }
}

/// <summary>
/// Batch of payment methods to apply, codes to delete and code changes.
/// </summary>
public class tRA_PaymentMethodsWithDeletes_DestinationContract
{
    public IEnumerable<tRA_SetPayMet_DestinationContract> PaymentMethods { get; set; }
    public IEnumerable<tRA_SetPayMet_Base_DestinationContract> DeletedPaymentMethods { get; set; }
    public IEnumerable<CodeChanges> ChangedPaymentMethodCodes { get; set; }
}

/// <summary>
/// Record checked by its Validate extension, which requires name, code, a timestamp and a nonzero
/// ReferredId.
/// </summary>
public class tHE_SetPayMet_DestinationContract
{
    public string code { get; set; }
    public string payment_method { get; set; }
    public string name { get; set; }
    public DateTime? system_version_uts { get; set; }
    public int ReferredId { get; set; }
    public int RcId { get; set; }
    public int PantheonId { get; set; }
}
