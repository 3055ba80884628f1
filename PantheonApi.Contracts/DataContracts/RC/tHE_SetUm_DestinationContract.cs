/*
 * Measurement unit record whose Validate extension checks code, name, system_version_uts and
 * ReferredId, but not PantheonId or RcId.
 */
namespace PantheonApi.Contracts.DataContracts.RC
{
    using System;

    public class tHE_SetUm_DestinationContract
    {
        public string code { get; set; }
        public string name { get; set; }
        public DateTime? system_version_uts { get; set; }
        public int ReferredId { get; set; }
        public int PantheonId { get; set; }
        public int RcId { get; set; }
    }
}
