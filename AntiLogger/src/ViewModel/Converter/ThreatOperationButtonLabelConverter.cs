/*
 * Chooses a button label from two inputs: the ThreatStatus passed as the converter parameter and a
 * bool binding value. True yields the state already reached (Ignored or Blocked); false yields the
 * action to offer (Ignore or Block).
 */
using AntiLoggerGlobal.Enums;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AntiLogger.ViewModel.Converter
{
    public class ThreatOperationButtonLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a boxed ThreatStatus. A plain string ConverterParameter
            // written in XAML would fail this cast.
            ThreatStatus status = (ThreatStatus)parameter;
            switch (status)
            {
                case ThreatStatus.IGNORE:
                    // The bound value must be a bool; null or another type throws on unboxing.
                    if ((bool)value)
                    {
                        return (string)Application.Current.Resources["AntiLogger.Threat.Classification.Ignored"];

                    }
                    else
                    {
                        return (string)Application.Current.Resources["AntiLogger.Threat.Operation.Ignore"];
                    }
                case ThreatStatus.BLOCK:
                    if ((bool)value)
                    {
                        return (string)Application.Current.Resources["AntiLogger.Threat.Classification.Blocked"];
                    }
                    else
                    {
                        return (string)Application.Current.Resources["AntiLogger.Threat.Operation.Block"];
                    }
            }

            // Any status other than IGNORE and BLOCK falls through to this fixed, unlocalized
            // text.
            return "not defined";

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is unsupported, so the binding must stay one-way.
            throw new NotImplementedException();
        }
    }
}
