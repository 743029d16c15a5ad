using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using Dapper;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Opens connections to the Encore database, the SQLite file named by the setting ENCORE_DB
    /// (default encore.db in the working folder), and applies Schema.sql the first time a file is opened.
    /// </summary>
    public static class EncoreDatabase
    {
        #region Fields

        private static readonly HashSet<string> _prepared = new HashSet<string>();
        private static readonly object _lock = new object();

        [ThreadStatic]
        private static SqliteConnection _transactionConnection;

        #endregion

        #region Constructors

        static EncoreDatabase()
        {
            // guids are stored as text
            SqlMapper.RemoveTypeMap(typeof(Guid));
            SqlMapper.RemoveTypeMap(typeof(Guid?));
            SqlMapper.AddTypeHandler(new GuidTextHandler());
        }

        #endregion

        #region Methods

        /// <summary>
        /// The full path of the database file in use.
        /// </summary>
        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("ENCORE_DB");
                return Path.GetFullPath(string.IsNullOrEmpty(path) ? "encore.db" : path);
            }
        }

        /// <summary>
        /// Opens a new connection, or hands out the one of the thread's open DAL transaction; the caller disposes it.
        /// </summary>
        public static SqliteConnection Open()
        {
            if (_transactionConnection != null)
            {
                return _transactionConnection;
            }
            string path = FilePath;
            SqliteConnection connection = new SqliteConnection("Data Source=" + path);
            connection.Open();
            lock (_lock)
            {
                if (!_prepared.Contains(path))
                {
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = ReadSchema();
                        command.ExecuteNonQuery();
                    }
                    _prepared.Add(path);
                }
            }
            return connection;
        }

        /// <summary>
        /// Starts a transaction that every connection the thread opens takes part in until it ends.
        /// </summary>
        internal static void BeginTransaction()
        {
            Open().Dispose();
            SqliteConnection connection = new TransactionConnection("Data Source=" + FilePath);
            connection.Open();
            connection.Execute("BEGIN IMMEDIATE");
            _transactionConnection = connection;
        }

        /// <summary>
        /// Commits or rolls back the thread's transaction and closes its connection.
        /// </summary>
        internal static void EndTransaction(bool commit)
        {
            SqliteConnection connection = _transactionConnection;
            _transactionConnection = null;
            connection.Execute(commit ? "COMMIT" : "ROLLBACK");
            connection.Dispose();
        }

        private static string ReadSchema()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Encore.DAL.SQLServer.Schema.sql"))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        #endregion

        /// <summary>
        /// The connection of a DAL transaction: the data access classes dispose it after each call,
        /// which leaves it open until the transaction ends.
        /// </summary>
        private class TransactionConnection : SqliteConnection
        {
            public TransactionConnection(string connectionString)
                : base(connectionString)
            {
            }

            protected override void Dispose(bool disposing)
            {
                if (_transactionConnection != this)
                {
                    base.Dispose(disposing);
                }
            }
        }

        private class GuidTextHandler : SqlMapper.TypeHandler<Guid>
        {
            public override void SetValue(IDbDataParameter parameter, Guid value)
            {
                parameter.Value = value.ToString();
            }

            public override Guid Parse(object value)
            {
                return Guid.Parse((string)value);
            }
        }
    }
}
