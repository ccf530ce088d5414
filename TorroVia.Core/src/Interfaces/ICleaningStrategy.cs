/*
 * One cleaning step per CleaningDataType: recommendation, cleaned state, clean-up, refresh, and
 * listing of entries by column name.
 */
using TorroVia.Core.Enums;

namespace TorroVia.Core.Interfaces;

public interface ICleaningStrategy
{
    CleaningDataType CleaningDataType { get; }
    bool GetRecommendation();
    bool IsCleaned { get; }
    bool CleanUp();
    void Refresh();
    IEnumerable<string> GetToBeDeletedEntries(string columnName);
}
