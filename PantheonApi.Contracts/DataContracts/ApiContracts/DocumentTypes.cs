/*
 * Response listing document types as DocType and Name pairs, with the same IsOk and Message fields
 * as DatabasesResponse.
 */
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class DocumentTypesResponse
    {
        public IEnumerable<DocumentType> DocumentTypes { get; set; }
        public string Message { get; set; }
        public bool IsOk { get; set; }
    }

    public class DocumentType
    {
        public string DocType { get; set; }
        public string Name { get; set; }
    }
}
