using Encore.SqlServer.Contract;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// A transaction on the Encore database that every data access call of the thread takes part in.
    /// </summary>
    public class DALTransaction : IDALTransaction
    {
        public void BeginTransaction()
        {
            EncoreDatabase.BeginTransaction();
        }

        public void CommitTransaction()
        {
            EncoreDatabase.EndTransaction(true);
        }

        public void RollbackTransaction()
        {
            EncoreDatabase.EndTransaction(false);
        }
    }
}
