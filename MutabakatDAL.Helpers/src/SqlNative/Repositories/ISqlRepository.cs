/*
 * Disposable contract for raw SQL work, covering connection open and close, transactions, command
 * text, SqlParameter management and three ways to execute.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace MutabakatDAL.Helpers.SqlNative.Repositories
{
    public interface ISqlRepository : IDisposable
    {
        void SetCommandTimeOut(int timeout);

        void OpenConnection();

        void CloseConnection();

        void ClearParameters();

        void BeginTransaction();

        void CommitTransaction();

        void RollbackTransaction();

        void SetSqlCommand(string query);

        void AddParameter(SqlParameter parameter);

        void DeleteParameter(SqlParameter parameter);

        /// <summary>
        /// ExecuteQuery returns rows as a DataTable, ExecuteNonQuery returns nothing, and
        /// ExecuteScalar returns one object.
        /// </summary>
        DataTable ExecuteQuery(string query);

        void ExecuteNonQuery(string query);

        object ExecuteScalar(string query);
    }
}
