/*
 * Persists one object of type T as JSON in a single file inside a folder and keeps read and write
 * failures from reaching the caller. Read falls back to a fresh T when the file is missing,
 * deserializes to null or throws; Write creates the folder if needed, logs any error and reports
 * success as a bool.
 */
using AbCommons.Helper;
using AbLog.Commons.Interfaces;
using System;
using System.IO;

namespace TorroVia.Core.Endpoint
{
    public class StorageEndpoint<T> where T : new()
    {
        private readonly IAbLog _log;
        private readonly string _sourceFolder;
        private readonly string _storageFullFilePath;

        public StorageEndpoint(IAbLog log, string sourceFolder, string fileName)
        {
            // Only the folder is validated; it is needed by Directory.CreateDirectory before every
            // write.
            if (string.IsNullOrEmpty(sourceFolder))
            {
                throw new ArgumentException($"Source folder must not be empty", nameof(sourceFolder));
            }

            _log = log;
            _sourceFolder = sourceFolder;
            _storageFullFilePath = Path.Combine(_sourceFolder, fileName);
        }

        public T Read()
        {
            try
            {
                if (!File.Exists(_storageFullFilePath))
                {
                    return new T();
                }

                Directory.CreateDirectory(_sourceFolder);

                T data = SerializationHelper.JsonDeserializeFromFile<T>(_storageFullFilePath);
                // A null result is replaced by a new T, so callers never get null from Read.
                return data != null ? data : new T();
            }
            catch (Exception ex)
            {
                _log?.Error("Error reading storage", ex);
                return new T();
            }
        }

        public bool Write(T data)
        {
            try
            {
                if (data == null)
                {
                    _log?.Error("Data must not be null");
                    return false;
                }

                Directory.CreateDirectory(_sourceFolder);

                SerializationHelper.JsonSerializeToFile(data, _storageFullFilePath);
                return true;
            }
            catch (Exception ex)
            {
                _log?.Error("Error writing storage", ex);
                return false;
            }
        }
    }
}
