/*
 * Names a database file and a table to clean, plus an optional delegate that supplies a where
 * clause; the delegate is null when none is given.
 */
using System;

namespace TorroVia.Core.Models.Cleaning
{
    public class CleaningTable
    {
        public string DatabaseName { get; }
        public string TableName { get; }
        public Func<string> WhereClauseProvider { get; }

        public CleaningTable(string file, string table, Func<string> whereClauseProvider = null)
        {
            DatabaseName = file;
            TableName = table;
            WhereClauseProvider = whereClauseProvider;
        }
    }
}
