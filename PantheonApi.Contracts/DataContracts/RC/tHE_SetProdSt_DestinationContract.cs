/*
 * Declares a contract type that has no members.
 */
namespace PantheonApi.Contracts.DataContracts.RC
{
    public class tHE_SetProdSt_DestinationContract
    {
    }
}
