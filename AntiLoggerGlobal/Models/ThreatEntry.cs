using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json.Serialization;
using AntiLoggerGlobal.Enums;
using TorroVia.Core.Enums;

namespace AntiLoggerGlobal.Models
{
    /// <summary>
    /// One finding of a scan: a process image or a browser extension. It is stored as JSON in the
    /// ignore and block lists, without its process.
    /// </summary>
    public class ThreatEntry : INotifyPropertyChanged
    {
        private ThreatStatus _status;

        public event PropertyChangedEventHandler PropertyChanged;

        public ThreatType Type { get; set; }
        public string Name { get; set; }
        /// <summary>The image path of a process, or the profile path of an extension.</summary>
        public string Path { get; set; }
        public string Origin { get; set; }
        public string Description { get; set; }
        public string Recommendation { get; set; }
        public BrowserType BrowserType { get; set; }
        public ThreatClassification Classification { get; set; }
        public List<DbServiceInfo> DbInfos { get; set; }
        public bool DbInfoSet { get; set; }

        [JsonIgnore]
        public Process Process { get; set; }

        public ThreatStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }
    }
}
