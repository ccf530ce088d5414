/*
 * Names a folder relative to a profile folder and how FolderCleaningStrategy clears it; by default
 * the folder is emptied but kept.
 */
using TorroVia.Core.Enums;

namespace TorroVia.Core.Models.Cleaning
{
    public class FolderStrategy
    {
        public string FolderName { get; set; }
        
        public FolderStrategyType FolderStrategyType { get; set; }
        
        public FolderStrategy(string name, FolderStrategyType type = FolderStrategyType.DeleteFolderContentOnly)
        {
            FolderName = name;
            FolderStrategyType = type;
        }
    }
}
