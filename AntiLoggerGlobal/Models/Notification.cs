using System;
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Windows.Input;

namespace AntiLoggerGlobal.Models
{
    /// <summary>A message in the notification panel; stored as JSON without its commands.</summary>
    public class Notification : INotifyPropertyChanged
    {
        private bool _isRead;

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }

        public bool IsRead
        {
            get => _isRead;
            set
            {
                // PropertyChanged is raised on every set, even when the value is unchanged, and
                // the panel saves the notification on each raise.
                _isRead = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRead)));
            }
        }

        /// <summary>
        /// Commands are not stored. A loaded notification has null commands until they are set
        /// again.
        /// </summary>
        [JsonIgnore]
        public ICommand ActionCommand { get; set; }

        [JsonIgnore]
        public ICommand DeleteCommand { get; set; }
    }
}
