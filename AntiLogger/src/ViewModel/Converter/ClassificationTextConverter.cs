/*
 * One-way WPF binding converter that turns a ThreatClassification into a localized label looked up
 * by key in the application resources.
 */
using AntiLoggerGlobal.Enums;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AntiLogger.ViewModel.Converter
{
    public class ClassificationTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing requires value to be a boxed ThreatClassification or its underlying
            // integer. A null value throws here.
            switch ((ThreatClassification)value)
            {
                case ThreatClassification.Undefined:
                    // The (string) cast passes null through when the key is missing, so a missing
                    // resource gives an empty binding rather than an exception.
                    return (string)Application.Current.Resources["AntiLogger.Threat.Classification.Neutral"];
                case ThreatClassification.Harmless:
                    return (string)Application.Current.Resources["AntiLogger.Threat.Classification.Harmless"];
                case ThreatClassification.Dangerous:
                    return (string)Application.Current.Resources["AntiLogger.Threat.Classification.Dangerous"];
                case ThreatClassification.Critical:
                    return (string)Application.Current.Resources["AntiLogger.Threat.Classification.Critical"];
                case ThreatClassification.NoThreat:
                    // NoThreat deliberately shows no text instead of a label.
                    return "";
                // Unlisted enum values fall back to the same Neutral label as Undefined.
                default: return (string)Application.Current.Resources["AntiLogger.Threat.Classification.Neutral"];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only source-to-target bindings work; a TwoWay binding throws here when the target
            // changes.
            throw new NotImplementedException();
        }
    }
}
