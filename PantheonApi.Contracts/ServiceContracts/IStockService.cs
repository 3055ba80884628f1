/*
 * Declares one asynchronous stock read: a GetStockServiceRequest goes in and a sequence of
 * tRA_Stock_DestinationContract records comes out.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Contracts.DataContracts.ServiceMessages;

namespace PantheonApi.Contracts.ServiceContracts
{
	public interface IStockService
	{
		Task<IEnumerable<tRA_Stock_DestinationContract>> GetStockAsync(GetStockServiceRequest request);
	}
}
