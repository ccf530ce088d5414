/*
 * Looks up process entries by name in a SQLite file called resources.db inside the given folder.
 * Each lookup opens its own connection, reads the matching rows of the processes table into
 * DbServiceInfo objects, and closes the connection in a finally block. The caller gets null when
 * nothing matches.
 */
using AbLog.Commons.Interfaces;
using AntiLoggerGlobal.Models;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace AntiLoggerDatabase
{
    //Database class
    public class DatabaseManager
    {
        //Standard database name
        private const string _dbFileName = "resources.db";
        //Log manager object
        private readonly IAbLog _log;

        //Database connection object
        SQLiteConnection dbConnection;
        //Database path string
        string dbPath;


        //initialisation with database folder and log manager objects
        public DatabaseManager(string dbPath, IAbLog log)
        {
            this._log = log;
            // The constructor argument is a folder, so for "data" the file used is
            // "data/resources.db".
            this.dbPath = Path.Combine(dbPath, _dbFileName);
        }

        //Private function for connecting to database
        private void ConnectToDatabase()
        {
            dbConnection = new SQLiteConnection("Data Source = " + dbPath + "; Version = 3;");
            dbConnection.Open();
        }

        //Function for getting service information from database
        public List<DbServiceInfo> GetServiceFromDatabase(string name, string origin = null)
        {
            // Each lookup opens its own connection and closes it before returning, also when the
            // query throws.
            ConnectToDatabase();

            try
            {
                List<DbServiceInfo> result = new List<DbServiceInfo>();

                using SQLiteCommand selectCommand = new SQLiteCommand("SELECT * FROM processes WHERE UPPER(name) LIKE @name", dbConnection);
                // Both sides are uppercased, so the match ignores case; any % or _ in name still
                // act as LIKE wildcards.
                selectCommand.Parameters.AddWithValue("@name", name.ToUpper());

                using SQLiteDataReader reader = selectCommand.ExecuteReader();

                // With no rows the method returns null, but if rows exist and every one fails to
                // map, it returns an empty list instead.
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        try
                        {
                            // Columns 1 to 5 map in order, and column 0 is not read. At most one
                            // leading space is removed, so " svchost" becomes "svchost" and "
                            // svchost" becomes " svchost".
                            DbServiceInfo serviceInfo = new DbServiceInfo()
                            {
                                Name = reader.GetString(1) != null && reader.GetString(1).StartsWith(" ") ? reader.GetString(1).Substring(1) : reader.GetString(1),
                                DescriptionName = reader.GetString(2) != null && reader.GetString(2).StartsWith(" ") ? reader.GetString(2).Substring(1) : reader.GetString(2),
                                Origin = reader.GetString(3) != null && reader.GetString(3).StartsWith(" ") ? reader.GetString(3).Substring(1) : reader.GetString(3),
                                DefaultPath = reader.GetString(4) != null && reader.GetString(4).StartsWith(" ") ? reader.GetString(4).Substring(1) : reader.GetString(4),
                                Classification = reader.GetString(5) != null && reader.GetString(5).StartsWith(" ") ? reader.GetString(5).Substring(1) : reader.GetString(5),
                            };
                            result.Add(serviceInfo);
                        }
                        catch (Exception ex)
                        {
                            // A row whose read throws is logged and skipped, and the loop goes on
                            // with the next row.
                            _log?.Error("Error while getting information for service '" + name + "'", ex);
                        }
                    }
                }
                else
                {
                    _log?.Warn("Service '" + name + "' has not been found in the database.");
                    return null;
                }

                return result;
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// This needs a lookup to have run first, since dbConnection is only assigned in
        /// ConnectToDatabase.
        /// </summary>
        public void CloseConnection()
        {
            dbConnection.Close();
            dbConnection.Dispose();
        }
    }
}
