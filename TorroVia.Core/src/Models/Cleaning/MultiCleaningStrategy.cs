/*
 * Combines several cleaning strategies into one; the derived class builds the list and the
 * strategies are refreshed, run and checked as a group.
 */
using System.Collections.Generic;
using System.Linq;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;

namespace TorroVia.Core.Models.Cleaning
{
    public abstract class MultiCleaningStrategy : CleaningStrategyBase
    {
        private readonly List<ICleaningStrategy> _cleaningStrategies = new List<ICleaningStrategy>();

        protected MultiCleaningStrategy(IBrowser browser, CleaningDataType cleaningDataType, IAbLog log) : base(browser, cleaningDataType, log)
        {
            // This runs from the base constructor, so any fields a derived constructor sets are
            // not yet assigned when the override fills the list.
            InitCleaningStrategies(_cleaningStrategies);
        }
        public override void Refresh()
        {
            // While the browser is active, neither the child strategies nor the base are
            // refreshed.
            if (!_browser.IsActive())
            {
                _cleaningStrategies.ForEach(s => s.Refresh());
                base.Refresh();
            }
        }
        protected override bool DoCleanUp()
        {
            // All stops at the first child that fails, so later children are not cleaned in that
            // run.
            return _cleaningStrategies.All(s => s.CleanUp());
        }
        protected override bool IsAllCleaned()
        {
            // An empty list counts as cleaned.
            return _cleaningStrategies.All(s => s.IsCleaned);
        }
        
        protected abstract void InitCleaningStrategies(List<ICleaningStrategy> cleaningStrategies);
        public abstract override IEnumerable<string> GetToBeDeletedEntries(string columnName);
    }
}
