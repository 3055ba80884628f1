/*
 * Pairs a value of type T with an operation type and two integer identifiers.
 */
namespace PantheonApi.Managers.RC
{
    public class DataProcessingItem<T>
    {
        public T ItemValue { get; set; }
        public ProcessingOperationType OperationType { get; set; }
        public int RcId { get; set; }
        public int PantheonId { get; set; }
    }
}
