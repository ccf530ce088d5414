/*
 * Cleans browser data by running SQL commands against database files. The delegate passed to the
 * constructor fills the command list once, given the browser. Each CleaningCommand pairs a
 * database path with a command that cleans and a query whose rows mean data is still there.
 * Cleaning and checking both run every command and report false if any one of them fails.
 */
using System.Collections.Generic;
using System.IO;
using TorroVia.Core.Enums;
using TorroVia.Core.Helper;
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;

namespace TorroVia.Core.Models.Cleaning
{
    public class SqlCommandCleaningStrategy : CleaningStrategyBase
    {
        public delegate void InitCleaningCommands(List<CleaningCommand> cleaningCommands, IBrowser browser); 
        
        private readonly List<CleaningCommand> _cleaningCommands = new List<CleaningCommand>();
        public SqlCommandCleaningStrategy(IBrowser browser, CleaningDataType cleaningDataType, InitCleaningCommands initCleaningCommands, IAbLog log) : base(browser, cleaningDataType, log)
        {
            initCleaningCommands(_cleaningCommands, browser);
        }

        protected override bool DoCleanUp()
        {
            return DoCleaningCommands(true);
        }

        protected override bool IsAllCleaned()
        {
            return DoCleaningCommands(false);
        }
        private bool DoCleaningCommands(bool isCleaning)
        {
            bool success = true;
            foreach (CleaningCommand cmd in _cleaningCommands)
            {
                // There is no early exit: a failing command does not keep the remaining commands
                // from running.
                if (!(isCleaning ? ExecuteDoCleaningCommand(cmd) : ExecuteIsCleanedCommand(cmd)))
                {
                    success = false;
                }
            }

            return success;
        }

        private bool ExecuteDoCleaningCommand(CleaningCommand cmd)
        {
            if (!File.Exists(cmd.Database))
            {
                _log?.Info($"Database {cmd.Database} does not exist. Considering as cleaned.");
                // A missing database has nothing to clean.
                return true;
            }
            
            // A negative result from the helper counts as failure.
            return SqlHelper.ExecuteNoQuerySqlCommand(cmd.Database, cmd.DoCleaningCommand, _log, false) >= 0;
        }
        
        private bool ExecuteIsCleanedCommand(CleaningCommand cmd)
        {
            // Clean means the query returns no rows; unlike cleaning, there is no check for a
            // missing file here.
            return !SqlHelper.QueryHasRecords(cmd.Database, cmd.IsCleanedCommand, _log);
        }
        
        public override IEnumerable<string> GetToBeDeletedEntries(string columnName)
        {
            // Not supported, because these commands give no list of entries.
            throw new System.NotSupportedException();
        }
    }
}
