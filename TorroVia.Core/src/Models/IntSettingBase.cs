/*
 * Models an integer browser setting stored in the profile setting files. Any value other than
 * DisabledValue counts as enabled, and Toggle switches between DisabledValue and EnabledValue.
 * Like the bool variant, Switch writes the value, re-reads it, and compares; children register
 * with their parent, and SwitchToRecommendation works on the parent before its children. Here
 * IsSettable is true unless a subclass overrides it.
 */
using TorroVia.Core.Enums;
using TorroVia.Core.Helper;
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorroVia.Core.Models
{
    public abstract class IntSettingBase : ISetting
    {
        public string Name { get; }
        public int IntValue { get; set; }
        /// <summary>
        /// ValueType must be an enum type for Enum.GetValues to accept it; a toggle is offered when
        /// the enum has two values or fewer.
        /// </summary>
        public bool HasToggle { get => Enum.GetValues(ValueType).Length <= 2; }
        public int FallbackValue { get; }
        public SettingType SettingType { get; }
        public Type ValueType { get; protected set; }
        public ISetting ParentSetting { get; }
        public List<ISetting> Children { get; }

        /// <summary>
        /// Toggle's target when switching on; DisabledValue defaults to 0 and is also the only
        /// value that counts as disabled.
        /// </summary>
        protected readonly int EnabledValue;
        protected readonly int DisabledValue;
        protected readonly IBrowser _browser;
        protected readonly IAbLog _log;

        protected IntSettingBase(IBrowser browser, ISetting parentSetting, IAbLog log, SettingType settingType, string name, int fallbackValue, int enabledValue, int disabledValue = 0)
        {
            _browser = browser;
            Children = new List<ISetting>();
            if (parentSetting != null)
            {
                ParentSetting = parentSetting;
                parentSetting.Children.Add(this);
            }
            _log = log;
            SettingType = settingType;
            Name = name;
            FallbackValue = fallbackValue;
            // ValueType is derived from the setting type instead of being fixed, and it later
            // drives HasToggle and the fallback in ReadCurrentValue.
            ValueType = PossibleValuesHelper.GetValueType(settingType);
            EnabledValue = enabledValue;
            DisabledValue = disabledValue;

        }


        public bool IsEnabled()
        {
            return IsEnabledValue(IntValue);
        }

        public virtual bool IsSettable()
        {
            return true;
        }

        public void Refresh()
        {
            IntValue = ReadCurrentValue();
        }

        public Result Toggle()
        {
            // With EnabledValue 1 and DisabledValue 0, a current value of 2 counts as enabled and
            // toggles to 0, and 0 toggles to 1.
            return Switch(IsEnabled() ? DisabledValue : EnabledValue);
        }

        public Result Switch(int newValue)
        {
            if (_browser.IsActive())
            {
                return Result.BrowserActive;
            }

            try
            {
                WriteNewValue(newValue);

                Refresh();

                // Success means the value read back equals the requested one, not merely that the
                // write returned.
                return newValue == IntValue ? Result.Successful : Result.Failed;
            }
            catch (Exception e)
            {
                _log?.Warn($"Error while changing value of '{SettingType}' for browser '{_browser.BrowserType}' to '{newValue}'", e);
                return Result.Failed;
            }
        }

        public object GetRecommendation(bool skipCache = false)
        {
            return _browser.GetRecommendationService().GetIntRecommendation(SettingType, skipCache);
        }
        public bool IsSetToRecommendation(bool skipCache = false)
        {
            if (!IsSettable())
            {
                // Reached only if a subclass makes IsSettable return false, since it returns true
                // here.
                return ParentSetting?.IsSetToRecommendation(skipCache) ?? false;
            }

            return IntValue == (int)GetRecommendation(skipCache);
        }

        public Result SwitchToRecommendation()
        {
            if (!IsSettable())
            {
                return Result.Failed;
            }

            // The cast assumes the recommendation service returns a boxed int for this setting
            // type.
            var res = Switch((int)GetRecommendation());
            if (res == Result.Successful)
            {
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

        protected virtual bool WriteNewValue(int newValue)
        {
            return ProfileSettingHelper.WriteIntSettingToAllProfileSettingFiles(_browser, Name, newValue);
        }

        protected virtual int ReadCurrentValue()
        {
            var intFromSetting = ProfileSettingHelper.GetIntSettingValueFromAllProfileSettingFiles(_browser, Name, FallbackValue);
            // If no stored value is found, the result is the first possible value that differs
            // from the recommendation: for values 0, 1, 2 and recommendation 0 it gives 1. If
            // every value equals the recommendation, FirstOrDefault gives 0.
            return intFromSetting ?? PossibleValuesHelper.GetValueList(ValueType).FirstOrDefault(x => x != (int)GetRecommendation());
        }

        protected virtual bool IsEnabledValue(int value)
        {
            // Any value other than DisabledValue is enabled; with DisabledValue 0, both 1 and 2
            // count as enabled.
            return value != DisabledValue;
        }
    }
}
