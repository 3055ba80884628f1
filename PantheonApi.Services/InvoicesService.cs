using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.ServiceContracts;
using PantheonApi.Managers.Pantheon;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Services
{
    public class InvoicesService : IInvoicesService
    {
        private InvoiceManager _invoiceManager;

        public InvoicesService()
        {
            _invoiceManager = new InvoiceManager();
        }
        public Task<DataTransferResponse> InsertInvoicesAsync(string dataLink, IEnumerable<Rc_tRA_Move> invoices)
        {
            return _invoiceManager.InsertInvoicesAsync_2(dataLink, invoices);
        }
    }
}
