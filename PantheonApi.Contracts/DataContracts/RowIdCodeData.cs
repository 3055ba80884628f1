/*
 * Pairs a row's integer id with its string code.
 */
namespace PantheonApi.Contracts.DataContracts
{
    public class RowIdCodeData
    {
        public int Id { get; set; }
        public string Code { get; set; }
    }
}
