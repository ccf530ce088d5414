// Stand-in for the maker's language library (AbLanguage): translations come from the
// application's resource dictionaries.
using System;
using System.Windows;
using AbLanguage.Model;

namespace AbLanguage
{
    public class Language
    {
        public event Action<LanguageMeta> LanguageChanged;

        /// <summary>The string stored under the key in the application's resources, or the key itself when there is none.</summary>
        public string GetTranslation(string key)
        {
            return Application.Current?.TryFindResource(key) as string ?? key;
        }
    }
}

namespace AbLanguage.Model
{
    public class LanguageMeta
    {
    }
}
