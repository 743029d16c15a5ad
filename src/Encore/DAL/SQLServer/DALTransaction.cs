using Encore.SqlServer.Contract;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// A transaction on the Encore database that every data access call of the thread takes part in.
    /// </summary>
    public class DALTransaction : IDALTransaction
    {
        private bool _open;

        public void BeginTransaction()
        {
            EncoreDatabase.BeginTransaction();
            _open = true;
        }

        public void CommitTransaction()
        {
            _open = false;
            EncoreDatabase.EndTransaction(true);
        }

        public void RollbackTransaction()
        {
            _open = false;
            EncoreDatabase.EndTransaction(false);
        }

        /// <summary>Rolls back the transaction when it is still open.</summary>
        public void Dispose()
        {
            if (_open)
            {
                RollbackTransaction();
            }
        }
    }
}
