/*
 * Response returning CashRegister records with the same Message and IsOk pair as several other
 * responses.
 */
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class RegisterCashRegistersResponse
    {
        public IEnumerable<CashRegister> CashRegisters { get; set; }
        public string Message { get; set; }
        public bool IsOk { get; set; }
    } 
}
