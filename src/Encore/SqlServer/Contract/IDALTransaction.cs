namespace Encore.SqlServer.Contract
{
    /// <summary>
    /// A database transaction that the data access calls made between its begin and its end take part in;
    /// disposing it rolls back one still open.
    /// </summary>
    public interface IDALTransaction : System.IDisposable
    {
        void BeginTransaction();

        void CommitTransaction();

        void RollbackTransaction();
    }
}
