// Stand-in for the maker's language library (AbLanguage): translations come from the
// application's resource dictionaries.
using System;
using System.Windows;
using AbLanguage.Model;

namespace AbLanguage
{
    public class Language
    {
        // The stand-in has one language, so it never changes and the event is never raised.
#pragma warning disable CS0067
        public event Action<LanguageMeta> LanguageChanged;
#pragma warning restore CS0067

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
