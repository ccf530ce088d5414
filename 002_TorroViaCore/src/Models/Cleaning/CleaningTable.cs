using System;

namespace TorroVia.Core.Models.Cleaning
{
    /// <summary>
    /// Names a table to clean; with no where clause provider, no condition is given.
    /// </summary>
    public class CleaningTable
    {
        public string DatabaseName { get; }
        public string TableName { get; }
        public Func<string> WhereClauseProvider { get; }

        public CleaningTable(string databaseName, string tablename, Func<string> whereClausePovider = null)
        {
            DatabaseName = databaseName;
            TableName = tablename;
            // The provider is a function, so the condition is built when it is called, not at
            // construction.
            WhereClauseProvider = whereClausePovider;
        }
    }
}
