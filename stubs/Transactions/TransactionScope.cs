// Stand-in for the one TransactionScope form the code uses, compiled into PantheonApi.Data only. Mono 6.8's own
// TransactionScope(TransactionScopeAsyncFlowOption.Enabled) commits its transaction twice on Dispose after Complete():
// the first commit writes the data, the second throws "Commit has already been called for this transaction.".
// This one commits once. Like Mono's, it keeps Transaction.Current on the thread (the stand-in's awaits finish synchronously).
namespace System.Transactions
{
    internal sealed class TransactionScope : IDisposable
    {
        private readonly Transaction _previous = Transaction.Current;
        private readonly CommittableTransaction _transaction = new CommittableTransaction();
        private bool _complete;

        public TransactionScope(TransactionScopeAsyncFlowOption asyncFlowOption)
        {
            Transaction.Current = _transaction;
        }

        public void Complete() => _complete = true;

        public void Dispose()
        {
            Transaction.Current = _previous;
            if (_complete) _transaction.Commit(); else _transaction.Rollback();
        }
    }
}
