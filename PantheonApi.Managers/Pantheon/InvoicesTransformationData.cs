using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using System.Collections.Generic;

namespace PantheonApi.Managers.Pantheon
{
    /// <summary>
    /// Used to transfer invoices between two resource with transform records to database objects
    /// </summary>
    public class InvoicesTransformationData
    {
        public DataTransferResponse TransferResponse { get; set; }
        /// <summary>
        /// No property has an initializer, so each collection stays null until a caller assigns it;
        /// check before enumerating.
        /// </summary>
        public IEnumerable<tHE_Move_Db> InvoicesToInsert { get; set; }
        public IEnumerable<tHE_LinkMoveMove_Db> InvoicesToCancel { get; set; }
        public IEnumerable<tHE_MoveFiscalisation_Db> InvoicesToFiscalize { get; set; }
        public IEnumerable<Rc_tRA_Move> InvoicesWithError { get; set; }
    }
}
