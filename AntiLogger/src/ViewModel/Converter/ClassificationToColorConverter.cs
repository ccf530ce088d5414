/*
 * One-way converter that maps a ThreatClassification to a Color from the application resources.
 * NoThreat gets gray, Undefined and Harmless get the approving color, Dangerous gets the warning
 * color and Critical gets the error color.
 */
using AntiLoggerGlobal.Enums;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace AntiLogger.ViewModel.Converter
{
    public class ClassificationToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // As with the text converter, value must unbox to ThreatClassification, and null
            // throws.
            switch ((ThreatClassification)value)
            {
                case ThreatClassification.NoThreat:
                    // This returns a Color struct, not a Brush. Unboxing a missing resource to
                    // Color throws NullReferenceException, unlike the string lookup in the text
                    // converter.
                    return (Color)System.Windows.Application.Current.Resources["DarkGrayColor"];
                case ThreatClassification.Undefined:
                    return (Color)System.Windows.Application.Current.Resources["NormalApprovingColor"];
                case ThreatClassification.Harmless:
                    return (Color)System.Windows.Application.Current.Resources["NormalApprovingColor"];
                case ThreatClassification.Dangerous:
                    return (Color)System.Windows.Application.Current.Resources["NormalWarningColor"];
                case ThreatClassification.Critical:
                    return (Color)System.Windows.Application.Current.Resources["NormalErrorColor"];
                default:
                    // Any value outside the enum gets the approving color, the same as Undefined
                    // and Harmless.
                    return (Color)System.Windows.Application.Current.Resources["NormalApprovingColor"];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is unsupported, so bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
