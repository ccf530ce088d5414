// Stand-in for the maker's application framework (AbDefault): what the trial screen shows.
using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace AbDefault.Model.TrialScreen
{
    public class TrialScreenParameter
    {
        public WindowStartupLocation WindowStartupLocation { get; set; }
        public string Feature1Key { get; set; }
        public string Feature2Key { get; set; }
        public string Feature3Key { get; set; }
        public string Feature4Key { get; set; }
        public string Feature5Key { get; set; }
        public XmlLanguage Language { get; set; } = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);
    }
}
