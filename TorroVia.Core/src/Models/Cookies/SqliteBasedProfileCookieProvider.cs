/*
 * Reads the distinct cookie hosts from a SQLite database at a fixed path. The query is built once
 * in the constructor by putting the host column and table names into the template. A missing
 * database file or a query that throws is logged, and both give an empty sequence.
 */
using TorroVia.Core.Helper;
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;

namespace TorroVia.Core.Models.Cookies
{
    public class SqliteBasedProfileCookieProvider : ICookieInformationProvider
    {
        /// <summary>
        /// {0} is the host column and {1} the table; for column "host" and table "cookies" this
        /// gives "SELECT DISTINCT host FROM cookies ORDER BY host ASC".
        /// </summary>
        private const string _domainQueryTemplate = "SELECT DISTINCT {0} FROM {1} ORDER BY {0} ASC";

        private readonly string _databasePath;
        private readonly string _domainQueryCommand;
        protected readonly ColumnNames _columnNames;
        protected readonly IAbLog _log;

        public IEnumerable<ICookieInformation> Cookies => Array.Empty<ICookieInformation>();

        /// <summary>
        /// Only Host is used here; the struct and the field are protected-visible so that
        /// subclasses can carry more column names.
        /// </summary>
        public struct ColumnNames
        {
            public string Host;
        }

        public SqliteBasedProfileCookieProvider(string dataBasePath, string tableName, ColumnNames columnNames, IAbLog log)
        {
            _databasePath = dataBasePath;
            _columnNames = columnNames;
            _domainQueryCommand = string.Format(_domainQueryTemplate, _columnNames.Host, tableName);
            _log = log;
        }

        /// <summary>
        /// Results come from SqlHelper.EnumerateQueryResults, already distinct and sorted in
        /// ascending order by the SQL itself.
        /// </summary>
        public IEnumerable<string> GetDistinctHosts()
        {
            if (File.Exists(_databasePath))
            {
                try
                {
                    return SqlHelper.EnumerateQueryResults<string>(_databasePath, _domainQueryCommand, _log);
                }
                catch (Exception e)
                {
                    _log?.Error($"Error reading distinct cookie hosts from {_databasePath}.", e);
                }
            }
            else
            {
                _log?.Warn($"{_databasePath} does not exist.");
            }
            return Array.Empty<string>();
        }
    }
}
