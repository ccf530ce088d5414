/*
 * Holds a database name together with two command strings, one that performs the cleaning and one
 * that checks whether it is done; all three remain settable after construction.
 */
namespace TorroVia.Core.Models.Cleaning
{
    public class CleaningCommand
    {
        public CleaningCommand(string database, string doCleaningCommand, string isCleanedCommand)
        {
            Database = database;
            DoCleaningCommand = doCleaningCommand;
            IsCleanedCommand = isCleanedCommand;
        }

        public string Database { get; set; }
        public string DoCleaningCommand { get; set; }
        public string IsCleanedCommand { get; set; }
    }
}
