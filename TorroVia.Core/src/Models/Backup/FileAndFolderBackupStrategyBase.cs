/*
 * Extends the file-based backup so that whole folders below a browser profile are saved too.
 * Folder contents are expanded to paths relative to the profile and handed to the inherited
 * GetBackupDataFromFiles. Files from folders are therefore read, stored and later restored exactly
 * like the single listed files.
 */
using System.Collections.Generic;
using System.IO;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;

namespace TorroVia.Core.Models.Backup
{
    public abstract class FileAndFolderBackupStrategyBase : FileBackupStrategyBase
    {
        private readonly string[] _folderNames;

        public FileAndFolderBackupStrategyBase(BackupDataType backupDataType, string[] fileNames, string[] folderNames, IAbLog log) : base(backupDataType, fileNames, log)
        {
            _folderNames = folderNames;
        }
        
        /// <summary>
        /// A null profile yields null, not an empty list; otherwise the listed files come first,
        /// then the folder contents.
        /// </summary>
        public override List<BackupData> GetBackupData(IProfile profile)
        {
            if (profile == null)
            {
                _log.Info($"Profile is null.");
                return null;
            }
            
            List<BackupData> result = new List<BackupData>();
            result.AddRange(GetBackupDataFromFiles(profile, _fileNames));
            result.AddRange(GetBackupDataFromDirectories(profile));
            return result;
        }

        private IEnumerable<BackupData> GetBackupDataFromDirectories(IProfile profile)
        {
            List<BackupData> result = new List<BackupData>();

            foreach (string folderName in _folderNames)
            {
                string fullFolderName = Path.Combine(profile.FullPath, folderName);
                // A missing folder is skipped without a log entry.
                if (!Directory.Exists(fullFolderName))
                {
                    continue;
                }

                List<string> filesInDirectory = new List<string>();
				               
                // Searches subfolders; each file keeps its path below the profile folder.
                string[] files = Directory.GetFiles(fullFolderName, "*", SearchOption.AllDirectories);

                foreach (string file in files)
                {
                    // the path relative to the profile keeps the folder name and any subfolders
                    filesInDirectory.Add(Path.GetRelativePath(profile.FullPath, file));
                }
                            
                // A relative path like "Cache\sub\file" combines back into the full path and into
                // the location "ProfileName\Cache\sub\file".
                result.AddRange(GetBackupDataFromFiles(profile, filesInDirectory.ToArray()));
            }

            return result;
        }
    }
}
