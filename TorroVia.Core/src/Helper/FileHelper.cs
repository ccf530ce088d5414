using System.Text;
using AbLog.Commons.Interfaces;
using TorroVia.Core.Models;

namespace TorroVia.Core.Helper
{
    public static class FileHelper
    {
        /// <summary>
        /// Reads a text file with the encoding its byte order mark names, UTF-8 without a mark
        /// otherwise. Null when the file is missing or can't be read.
        /// </summary>
        public static FileContent LoadFileContent(string path, IAbLog log)
        {
            if (!File.Exists(path))
            {
                log?.Debug($"{path} does not exist.");
                return null;
            }
            try
            {
                using var reader = new StreamReader(path, new UTF8Encoding(false), detectEncodingFromByteOrderMarks: true);
                string content = reader.ReadToEnd();
                return new FileContent(content, reader.CurrentEncoding);
            }
            catch (Exception e)
            {
                log?.Error($"Error reading {path}", e);
                return null;
            }
        }

        /// <summary>Deletes the folder's files, and with recursive its subfolders too; the folder stays.</summary>
        public static void DeleteDirectoryContents(string path, bool recursive)
        {
            var directory = new DirectoryInfo(path);
            foreach (var file in directory.EnumerateFiles())
            {
                file.Delete();
            }
            if (recursive)
            {
                foreach (var subDirectory in directory.EnumerateDirectories())
                {
                    subDirectory.Delete(true);
                }
            }
        }
    }
}
