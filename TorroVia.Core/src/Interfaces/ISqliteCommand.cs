/*
 * Declares a disposable contract for running SQLite commands, each call returning a data reader, a
 * single scalar value or an integer count.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace TorroVia.Core.Interfaces
{
    public interface ISqliteCommand : IDisposable
    {
        SQLiteDataReader ExecuteReader(SQLiteDataReader errorResult = null);
        SQLiteDataReader ExecuteReader(CommandBehavior behavior, SQLiteDataReader errorResult = null);
        object ExecuteScalar(object errorResult = null);
        int ExecuteNonQuery(int errorResult = 0);
    }
}
