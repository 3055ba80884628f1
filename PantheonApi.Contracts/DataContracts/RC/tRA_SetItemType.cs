/*
 * Defines the shapes used to transfer item types: a serializable base that holds acSetOfItem, a
 * full contract that extends it, a batch with deleted codes and code changes, and the
 * tHE_SetItemType contract that its Validate extension checks.
 */
namespace PantheonApi.Contracts.DataContracts.RC;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

[DataContract()]
public class tRA_SetItemType_Base_DestinationContract
{    
    /// <summary>
    /// This is the base's only member, so entries in DeletedTypeCodes carry just this value.
    /// </summary>
    [DataMember()]
    public string acSetOfItem { get; set; }
}

[DataContract()]
public class tRA_SetItemType_DestinationContract : tRA_SetItemType_Base_DestinationContract
{
    [DataMember()]
    public string acType { get; set; }
    [DataMember()]
    public string acName { get; set; }
    [DataMember()]
    public DateTime? system_version_uts { get; set; }
    [DataMember()]
    public int anQId { get; set; }
    /// <summary>
    /// Unlike in the item contract, PantheonId and RcId are marked DataMember here, so they are
    /// serialized.
    /// </summary>
    [DataMember()]
    public int PantheonId { get; set; }
    [DataMember()]
    public int RcId { get; set; }
}

public class tRA_ItemTypesWithDeletes_DestinationContract
{
    public IEnumerable<tRA_SetItemType_DestinationContract> Types { get; set; }
    public IEnumerable<tRA_SetItemType_Base_DestinationContract> DeletedTypeCodes { get; set; }
    public IEnumerable<CodeChanges> ChangedTypeCodes { get; set; }
}

public class tHE_SetItemType_DestinationContract
{
    public string acSetOfItem { get; set; }
    public string acType { get; set; }
    public string acName { get; set; }
    public DateTime? system_version_uts { get; set; }
    public int ReferredId { get; set; }
    public int RcId { get; set; }
    public int PantheonId { get; set; }
}
