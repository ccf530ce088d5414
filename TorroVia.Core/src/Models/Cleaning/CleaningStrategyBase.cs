/*
 * Common base for cleaning strategies. CleanUp runs the subclass's DoCleanUp, and Refresh stores
 * the subclass's IsAllCleaned result in IsCleaned. The recommendation for this data type comes
 * from the browser's recommendation service.
 */
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;
using System.Collections.Generic;

namespace TorroVia.Core.Models.Cleaning
{
    public abstract class CleaningStrategyBase : ICleaningStrategy
    {
        protected readonly IAbLog _log;
        protected readonly IBrowser _browser;

        public CleaningDataType CleaningDataType { get; }

        public bool IsCleaned { get; protected set; }

        protected CleaningStrategyBase(IBrowser browser, CleaningDataType cleaningDataType, IAbLog log)
        {
            _browser = browser;
            _log = log;
            CleaningDataType = cleaningDataType;
        }

        public bool GetRecommendation()
        {
            return _browser.GetRecommendationService().GetCleaningRecommendation(CleaningDataType);
        }

        public virtual void Refresh()
        {
            // While the browser is active, IsCleaned keeps its previous value instead of being
            // re-checked.
            if (!_browser.IsActive())
            {
                IsCleaned = IsAllCleaned();
            }
        }

        public virtual bool CleanUp()
        {
            // CleanUp does not update IsCleaned, so callers need Refresh afterwards to see the new
            // state.
            return DoCleanUp();
        }

        protected abstract bool IsAllCleaned();

        protected abstract bool DoCleanUp();

        public abstract IEnumerable<string> GetToBeDeletedEntries(string columnName);
    }
}
