/*
 * Declares the measurement unit transfer shapes: a code-only base, a full unit with name,
 * timestamp and ids, and a batch with units, deleted codes and code changes.
 */
namespace PantheonApi.Contracts.DataContracts.RC;

using System;
using System.Collections.Generic;

public class tRA_SetUm_Base_DestinationContract
{
    public string code { get; set; }
}

public class tRA_SetUm_DestinationContract : tRA_SetUm_Base_DestinationContract
{
    public string name { get; set; }
    public DateTime? system_version_uts { get; set; }
    public int anQId { get; set; }
    public int PantheonId { get; set; }
    public int RcId { get; set; }
}

public class tRA_MeasurementUnitsWithDeletes_DestinationContract
{
    public IEnumerable<tRA_SetUm_DestinationContract> MeasurementUnits { get; set; }
    /// <summary>
    /// Deleted units are named only by their code.
    /// </summary>
    public IEnumerable<tRA_SetUm_Base_DestinationContract> DeletedMeasurementUnitCodes { get; set; }

    public IEnumerable<CodeChanges> ChangedMeasurementUnitCodes { get; set; }

}
