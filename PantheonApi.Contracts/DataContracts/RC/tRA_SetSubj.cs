/*
 * Defines the shapes used to transfer subjects: a code-only base and a full subject contract that
 * extends it. It also has a batch of subjects with deleted codes and code changes, and a general
 * carrier of deleted string keys, deleted anQIds and key changes. The tHE_SetSubj contract is
 * checked by its Validate extension.
 */
namespace PantheonApi.Contracts.DataContracts.RC;

using System;
using System.Collections.Generic;

public class tRA_SetSubj_Base_DestinationContract
{   
    public string code { get; set; }
}

/// <summary>
/// This contract adds oib_prefix, which the tHE_SetSubj contract does not have; that contract has
/// code_prefix instead.
/// </summary>
public class tRA_SetSubj_DestinationContract : tRA_SetSubj_Base_DestinationContract
{
    //tHE_SetSubj fields
    public string oib_prefix { get; set; }
    public string oib { get; set; }
    public string acName { get; set; }
    public string street { get; set; }
    public string town { get; set; }
    public string zip_code { get; set; }
    public string is_vat { get; set; }
    public DateTime? system_version_uts { get; set; }
    public string is_active { get; set; }
    public string acBuyer { get; set; }
    public string acSupplier { get; set; }
    public string acWarehouse { get; set; }
    public string acDept { get; set; }

    public int anQId { get; set; }

    public int RcId { get; set; }

    public int PantheonId { get; set; }
    public string countryISOCode { get; set; }
}

public class tRA_SubjectsWithDeletes_DestinationContract
{
    public IEnumerable<tRA_SetSubj_DestinationContract> Subjects { get; set; }
    public IEnumerable<tRA_SetSubj_Base_DestinationContract> DeletedSubjectCodes { get; set; }
    public IEnumerable<CodeChanges> ChangedSubjectCodes { get; set; }

}

/// <summary>
/// Not tied to one entity: deletions come either as string keys or as anQId numbers, and key
/// changes come as CodeChanges.
/// </summary>
public class PrimaryKeyStringChangesData
{
    public IEnumerable<string> DeletedStringPrimaryKeys { get; set; }

    public IEnumerable<int> DeletedAnQIds { get; set; }

    public IEnumerable<CodeChanges> ChangedKeys { get; set; }

}

/// <summary>
/// Its Validate extension requires acName, code and countryISOCode. When is_active and the four
/// flags are set, it accepts only Y or N, and it treats a ReferredId of 0 as unset.
/// </summary>
public class tHE_SetSubj_DestinationContract
{
    //tHE_SetSubj fields
    public string code { get; set; }
    public string oib { get; set; }
    public string acName { get; set; }
    public string street { get; set; } 
    public string is_vat { get; set; }
    public DateTime? system_version_uts { get; set; }
    public string is_active { get; set; }
    public string code_prefix { get; set; }
    public string town { get; set; }
    public string zip_code { get; set; }
    public string acBuyer { get; set; }
    public string acSupplier { get; set; }
    public string acWarehouse { get; set; }
    public string acDept { get; set; }
    public int ReferredId { get; set; }


    public int RcId { get; set; }

    public int PantheonId { get; set; }
    public string countryISOCode { get; set; }
}
