/*
 * Describes a shortcut: its target executable, title, link file path, arguments and version
 * details of the target. The setters normalize input: the title drops a trailing .lnk, and the
 * version, product and company names turn null into an empty string.
 */
using System;

namespace TorroVia.Core.Models
{
    public class LinkInfo
    {
        private string _linkTitle;
        private string _applicationVersion;
        private string _productName;
        private string _companyName;

        public string ExePath { get; set; }

        public string LinkTitle
        {
            get
            {
                return _linkTitle;
            }
            set
            {
                _linkTitle = value;
                // Example: Editor.LNK becomes Editor, since the check ignores case; a value of
                // just .lnk is kept as it is. A null value throws here.
                if (!_linkTitle.EndsWith(".lnk", StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
                if (value.Length > 4)
                {
                    _linkTitle = value.Substring(0, value.Length - 4);
                }
            }
        }

        public string ApplicationVersion
        {
            get
            {
                return _applicationVersion;
            }
            set
            {
                _applicationVersion = value ?? string.Empty;
            }
        }
        public string ProductName
        {
            get
            {
                return _productName;
            }
            set
            {
                _productName = value ?? string.Empty;
            }
        }
        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            set
            {
                _companyName = value ?? string.Empty;
            }
        }

        public string LinkFilePath { get; set; }

        public string Arguments { get; set; }

        /// <summary>
        /// Shows the executable path, which is null until ExePath is set.
        /// </summary>
        public override string ToString()
        {
            return ExePath;
        }
    }
}
