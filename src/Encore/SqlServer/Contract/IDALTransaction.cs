namespace Encore.SqlServer.Contract
{
    /// <summary>
    /// A database transaction that the data access calls made between its begin and its end take part in.
    /// </summary>
    public interface IDALTransaction
    {
        void BeginTransaction();

        void CommitTransaction();

        void RollbackTransaction();
    }
}
