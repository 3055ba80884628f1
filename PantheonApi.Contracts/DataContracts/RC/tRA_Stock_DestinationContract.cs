/*
 * Stock quantity for a warehouse and an ident, with an optional version timestamp.
 */
namespace PantheonApi.Contracts.DataContracts.RC
{
    using System;

    public class tRA_Stock_DestinationContract
    {
        public decimal quantity { get; set; }
        public DateTime? version_uts { get; set; }
        public string tHE_Stock_acWarehouse { get; set; }
        public string tHE_Stock_acIdent { get; set; }
    }
}
