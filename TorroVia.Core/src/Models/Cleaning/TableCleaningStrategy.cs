/*
 * Cleans browser data by deleting rows from tables in database files inside every profile of the
 * browser, optionally only the rows that a WHERE clause selects. For each profile and
 * CleaningTable, the database path is the profile folder joined with the table's database name.
 * DoCleanUp deletes matching rows and compacts the file, IsAllCleaned checks for remaining rows,
 * and GetToBeDeletedEntries lists one column's values from the rows a cleanup would remove. All
 * three build their filter through GetWhereClause, so they work on the same set of rows.
 */
using System.Collections.Generic;
using System.IO;
using TorroVia.Core.Enums;
using TorroVia.Core.Helper;
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;

namespace TorroVia.Core.Models.Cleaning
{
    public class TableCleaningStrategy : CleaningStrategyBase
    {
        protected readonly CleaningTable[] _tables;
        public TableCleaningStrategy(IBrowser browser, CleaningDataType cleaningDataType, CleaningTable[] cleaningTables, IAbLog log) : base(browser, cleaningDataType, log)
        {
            _tables = cleaningTables;
        }

        protected override bool IsAllCleaned()
        {
            return AreTablesCleaned();
        }

        protected override bool DoCleanUp()
        {
            return CleanUpTables();
        }

        protected virtual bool CleanUpTables()
        {
            bool success = true;

            // With no tables there is nothing to clean, so this counts as success; the check and
            // the listing treat that case the same way.
            if (_tables == null || _tables.Length == 0)
            {
                return success;
            }
            
            foreach (IProfile profile in _browser.GetProfiles())
            {
                foreach (CleaningTable table in _tables)
                {
                    // Every table is tried; one failure makes the overall result false without
                    // stopping the rest.
                    if (!ClearTable(table, profile.FullPath))
                    {
                        success = false;
                    }
                }
            }

            return success;
        }
        
        protected virtual bool AreTablesCleaned()
        {
            bool cleaned = true;

            if (_tables == null || _tables.Length == 0)
            {
                return cleaned;
            }
           
            foreach (IProfile profile in _browser.GetProfiles())
            {
                foreach (CleaningTable table in _tables)
                {
                    // The check stops at the first table that still has matching rows.
                    if (!IsTableEmpty(table, profile.FullPath))
                    {
                        return false;
                    }
                }
            }

            return cleaned;
        }

        public override IEnumerable<string> GetToBeDeletedEntries(string columnName)
        {
            var result = new List<string>();
            
            if (_tables == null || _tables.Length == 0)
            {
                return result;
            }

            foreach (IProfile profile in _browser.GetProfiles())
            {
                foreach (CleaningTable table in _tables)
                {
                    // Looks up the column in the database of every profile and table whose
                    // database file exists.
                    string fileName = Path.Combine(profile.FullPath, table.DatabaseName);

                    if (!File.Exists(fileName))
                    {
                        _log?.Info($"Database {fileName} does not exist. Entries to be deleted can't be fetched.");
                        continue;
                    }
                    
                    // This uses the same filter as ClearTable, so the list matches what a cleanup
                    // would delete.
                    var query = $"SELECT {columnName} FROM {table.TableName}" + GetWhereClause(table) + ";";
                    result.AddRange(SqlHelper.EnumerateQueryResults<string>(fileName, query, _log));
                }
            }

            return result;
        }

        protected bool IsTableEmpty(CleaningTable table, string profileDirectory)
        {
            string query = "SELECT * FROM " + table.TableName + GetWhereClause(table);
            // Unlike ClearTable, there is no file check here; how a missing database is handled
            // rests with SqlHelper.QueryHasRecords.
            return !SqlHelper.QueryHasRecords(Path.Combine(profileDirectory, table.DatabaseName), query, _log);
        }
        
        protected bool ClearTable(CleaningTable table, string profileDirectory)
        {
            string fileName = Path.Combine(profileDirectory, table.DatabaseName);
            
            if (!File.Exists(fileName))
            {
                _log?.Info($"Database {fileName} does not exist. Considering as cleared.");
                return true;
            }
            
            // VACUUM runs after the delete to rebuild the file and free the space the removed rows
            // took.
            string sql = "DELETE FROM " + table.TableName + GetWhereClause(table) + "; VACUUM;";
            // A negative result from the helper counts as failure.
            return SqlHelper.ExecuteNoQuerySqlCommand(fileName, sql, _log, false) >= 0;
        }

        private string GetWhereClause(CleaningTable table)
        {
            // The provider is called anew for each query, so its clause can change between calls;
            // no provider, or a null result, means no filter and the whole table is used.
            string whereClause = table.WhereClauseProvider?.Invoke() ?? string.Empty;

            if (!string.IsNullOrWhiteSpace(whereClause) && !whereClause.TrimStart().ToUpper().StartsWith("WHERE "))
            {
                // For example, the clause from CookieHelper.BuildWhereClauseFromExcludedDomains,
                // host NOT REGEXP "...", becomes " WHERE host NOT REGEXP "..."". Text that already
                // starts with WHERE, in any letter case, is returned unchanged.
                whereClause = " WHERE " + whereClause;
            }

            return whereClause;
        }
    }
}
