/*
 * Represents one extension, identified by id and type, across a list of info providers. Each query
 * asks the providers with the same id: installed or active means at least one provider says so.
 * The name comes from the first provider that has the extension installed.
 */
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace TorroVia.Core.Models.Extensions
{
    public class ExtensionBase : IExtension
    {
        private readonly string _id;
        private readonly ExtensionType _extensionType;
        private readonly List<IExtensionInfoProvider> _providers;

        public ExtensionBase(ExtensionType extensionType, string id, List<IExtensionInfoProvider> providers)
        {
            _id = id;
            _extensionType = extensionType;
            _providers = providers;
        }


        public string GetName()
        {
            if (IsInstalled())
            {
                // Only providers that report the extension installed are asked for a name, and the
                // first of them supplies it; the result is null when none has it installed.
                return _providers.Where(b => b.IsExtensionInstalled(_id))
                                 .Select(x => x.GetExtensionName(_id))
                                 .FirstOrDefault();
            }

            return null;
        }

        public List<IExtensionInfoProvider> GetProviders()
        {
            // The internal list is returned as it is, so a caller that changes it changes this
            // extension's providers.
            return _providers;
        }

        public BrowserType GetBrowserType()
        {
            // The browser type comes from the first provider, so the list must contain at least
            // one provider.
            return _providers[0].GetBrowserType();
        }

        public ExtensionType GetExtensionType()
        {
            return _extensionType;
        }

        public string GetId()
        {
            return _id;
        }

        public bool IsActive()
        {
            return _providers.Any(b => b.IsExtensionActive(_id));
        }

        public bool IsInstalled()
        {
            return _providers.Any(b => b.IsExtensionInstalled(_id));
        }
    }
}
