/*
 * Holds a document type code with its display name.
 */
namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class DocumentTypeMetadata
    {
        public string DocType { get; set; }
        public string Name { get; set; }
    }
}
