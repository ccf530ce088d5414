using System.Data.SQLite;
using System.Text.RegularExpressions;
using AbLog.Commons.Interfaces;

namespace TorroVia.Core.Helper
{
    /// <summary>
    /// Runs SQL against a browser's SQLite file. A missing database file is never created: the
    /// connection fails instead. Every connection knows REGEXP, which the cookie filter uses.
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>Returns the number of changed rows, or -1 when the command failed.</summary>
        public static int ExecuteNoQuerySqlCommand(string databasePath, string sql, IAbLog log, bool useTransaction)
        {
            try
            {
                using var connection = Open(databasePath);
                using var transaction = useTransaction ? connection.BeginTransaction() : null;
                using var command = new SQLiteCommand(sql, connection, transaction);
                int changed = command.ExecuteNonQuery();
                transaction?.Commit();
                return changed;
            }
            catch (Exception e)
            {
                log?.Error($"Error executing '{sql}' on {databasePath}", e);
                return -1;
            }
        }

        /// <summary>False also when the query failed.</summary>
        public static bool QueryHasRecords(string databasePath, string query, IAbLog log)
        {
            try
            {
                using var connection = Open(databasePath);
                using var command = new SQLiteCommand(query, connection);
                using var reader = command.ExecuteReader();
                return reader.Read();
            }
            catch (Exception e)
            {
                log?.Error($"Error querying '{query}' on {databasePath}", e);
                return false;
            }
        }

        /// <summary>
        /// Yields the first column of each row while the caller enumerates; the database is opened
        /// only then, so errors reach the caller during enumeration.
        /// </summary>
        public static IEnumerable<T> EnumerateQueryResults<T>(string databasePath, string query, IAbLog log)
        {
            using var connection = Open(databasePath);
            using var command = new SQLiteCommand(query, connection);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                yield return reader.IsDBNull(0) ? default : (T)Convert.ChangeType(reader.GetValue(0), typeof(T));
            }
        }

        private static SQLiteConnection Open(string databasePath)
        {
            var connection = new SQLiteConnection($"Data Source={databasePath};FailIfMissing=True");
            connection.Open();
            connection.BindFunction(new SQLiteFunctionAttribute("REGEXP", 2, FunctionType.Scalar), new RegexpFunction());
            return connection;
        }

        /// <summary>"value REGEXP pattern" calls regexp(pattern, value).</summary>
        private class RegexpFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                return args[1] != null && args[1] != DBNull.Value && Regex.IsMatch(args[1].ToString(), args[0].ToString());
            }
        }
    }
}
