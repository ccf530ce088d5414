/*
 * Models one on/off browser setting that is stored in the profile setting files and can sit in a
 * parent/child tree. Refresh reads the stored value back into Value. Switch writes a new value,
 * re-reads it, and reports success only if the re-read value matches. A child adds itself to its
 * parent's Children when constructed, and it can be changed only while every ancestor is enabled
 * and settable. SwitchToRecommendation applies the recommended value to this node first and only
 * then to its children.
 */
using TorroVia.Core.Enums;
using AbLog.Commons.Interfaces;
using System.Collections.Generic;
using TorroVia.Core.Helper;
using System.Linq;
using System;
using TorroVia.Core.Interfaces;

namespace TorroVia.Core.Models
{
    public abstract class BoolSettingBase : ISetting
    {
        public string Name { get; }
        public bool Value { get; set; }
        /// <summary>
        /// Maps the bool to 1 or 0, and any nonzero write becomes true; for example, assigning 5
        /// stores true and reads back as 1.
        /// </summary>
        public int IntValue { get => Value ? 1 : 0; set => Value = value != 0; }
        public bool HasToggle => true;
        public bool FallbackValue { get; }
        public SettingType SettingType { get; }
        public Type ValueType { get; protected set; }

        public ISetting ParentSetting { get; }
        public List<ISetting> Children { get; }

        protected readonly IBrowser _browser;
        protected readonly IAbLog _log;


        protected BoolSettingBase(IBrowser browser, ISetting parentSetting, IAbLog log, SettingType settingType, string name, bool fallbackValue)
        {
            Children = new List<ISetting>();
            _browser = browser;
            _log = log;
            if (parentSetting != null)
            {
                ParentSetting = parentSetting;
                // The child adds itself to the parent's list, so the parent must exist first, and
                // each construction adds one more entry.
                parentSetting.Children.Add(this);
            }
            SettingType = settingType;
            Name = name;
            FallbackValue = fallbackValue;
            ValueType = typeof(BoolEnum);
        }

        public bool IsEnabled()
        {
            return Value;
        }

        public virtual bool IsSettable()
        {
            // Recursive up the chain: a root is settable, and a child is settable only if its
            // parent's Value is true and the parent is settable in turn.
            return (ParentSetting == null || (ParentSetting.IsEnabled() && ParentSetting.IsSettable()));
        }

        public void Refresh()
        {
            Value = ReadCurrentValue();
        }

        public Result Toggle()
        {
            // Passes 0 when currently enabled and 1 when disabled.
            return Switch(IsEnabled() ? 0 : 1);
        }

        public Result Switch(int newValue)
        {
            // Nothing is written while the browser is active; the caller gets BrowserActive
            // instead of Failed.
            if (_browser.IsActive())
            {
                return Result.BrowserActive;
            }

            try
            {
                WriteNewValue(newValue != 0);

                Refresh();

                // Success is judged against the value read back, so a request of 2 writes true,
                // reads back IntValue 1 and reports Failed.
                return newValue == IntValue ? Result.Successful : Result.Failed;
            }
            catch (Exception e)
            {
                _log?.Warn($"Error while changing value of '{SettingType}' for browser '{_browser.BrowserType}' to '{newValue}'", e);
                return Result.Failed;
            }
        }

        public Result SwitchToRecommendation()
        {
            if (!IsSettable())
            {
                return Result.Failed;
            }

            var res = Switch((bool)GetRecommendation() ? 1 : 0);
            if (res == Result.Successful)
            {
                // All stops at the first child that fails, so later children are not switched;
                // children see this node's new Value when they check IsSettable.
                if (Children.All(c => c.SwitchToRecommendation() == Result.Successful))
                {
                    return Result.Successful;
                }
                else
                {
                    return Result.Failed;
                }
            }
            return res;
        }

        public object GetRecommendation(bool skipCache = false)
        {
            return _browser.GetRecommendationService().GetBoolRecommendation(SettingType, skipCache);
        }

        public bool IsSetToRecommendation(bool skipCache = false)
        {
            if (!IsSettable())
            {
                // A non-settable setting defers to its parent's verdict, and without a parent the
                // answer is false.
                return ParentSetting?.IsSetToRecommendation(skipCache) ?? false;
            }

            // The cast assumes the recommendation service returns a boxed bool for this setting
            // type.
            return Value == (bool)GetRecommendation(skipCache);
        }

        protected virtual bool WriteNewValue(bool newValue)
        {
            return ProfileSettingHelper.WriteBoolSettingToAllProfileSettingFiles(_browser, Name, newValue);
        }

        protected virtual bool ReadCurrentValue()
        {
            var valueFromSetting = ProfileSettingHelper.GetBoolSettingValueFromAllProfileSettingFiles(_browser, Name, FallbackValue);
            // When the helper yields null, the value is taken as the opposite of the
            // recommendation, so IsSetToRecommendation reports false until a value is stored.
            return valueFromSetting ?? !(bool)GetRecommendation();
        }
    }
}
