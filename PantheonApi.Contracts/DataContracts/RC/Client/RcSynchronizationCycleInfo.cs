/*
 * Records one synchronization cycle: its start and end times, the local and master site ids, and
 * error messages keyed by string.
 */
namespace PantheonApi.Contracts.DataContracts.RC.Client;

using System.Collections.Generic;
using System;

public class RcSynchronizationCycleInfo
{
    public RcSynchronizationCycleInfo()
    {
        ErrorMessages = new Dictionary<string, string>();
    }


    public DateTime Started { get; set; }

    public DateTime Ended { get; set; }

    public int LocalSiteId { get; set; }

    public int MasterSiteId { get; set; }

    public Dictionary<string, string> ErrorMessages { get; set; }
}
