/*
 * Bindable model for one maintenance entry of an engine in a profile. Each notifying setter raises
 * PropertyChanged only when the new value differs from the stored one, so setting the same value
 * again updates nothing. MaintenanceType, Date, Name and SourceId are plain auto-properties with
 * no change notification. Expanded starts true on iOS and false on other platforms.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using VesselViewMobile.UI.Annotations;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Maintenance
{
    public class MaintenanceItem : INotifyPropertyChanged
    {
        public String MaintenanceType { get; set; }
        public DateTime Date { get; set; }
        public string Name { get; set; }
        private int _inspect;
        /// <summary>
        /// An equal value raises no event, so setting 5 twice raises only one notification.
        /// </summary>
        public int Inspect
        {
            get { return _inspect; }
            set
            {
                if (_inspect != value)
                {
                    _inspect = value;
                    OnPropertyChanged(nameof(Inspect));
                }
            }
        }

        private int _replace;
        public int Replace
        {
            get { return _replace; }
            set
            {
                if (_replace != value)
                {
                    _replace = value;
                    OnPropertyChanged(nameof(Replace));
                }
            }
        }

        private bool _inspected;
        /// <summary>
        /// A flag that raises a notification only when it flips.
        /// </summary>
        public bool Inspected
        {
            get { return _inspected; }
            set
            {
                if (_inspected != value)
                {
                    _inspected = value;
                    OnPropertyChanged(nameof(Inspected));

                }
            }
        }

        private bool _replaced;
        public bool Replaced
        {
            get { return _replaced; }
            set
            {
                if (_replaced != value)
                {
                    _replaced = value;
                    OnPropertyChanged(nameof(Replaced));
                }
            }
        }

        private bool _canBeReplaced;
        /// <summary>
        /// Flag with change notification, stored separately from Replaced and Replace.
        /// </summary>
        public bool CanBeReplaced
        {
            get { return _canBeReplaced; }
            set
            {
                if (_canBeReplaced != value)
                {
                    _canBeReplaced = value;
                    OnPropertyChanged(nameof(CanBeReplaced));
                }
            }
        }
        private bool _canBeInspected;
        /// <summary>
        /// Flag with change notification, stored separately from Inspected and Inspect.
        /// </summary>
        public bool CanBeInspected
        {
            get { return _canBeInspected; }
            set
            {
                if (_canBeInspected != value)
                {
                    _canBeInspected = value;
                    OnPropertyChanged(nameof(CanBeInspected));
                }
            }
        }

        private string _notes;
        public string Notes
        {
            get { return _notes; }
            set
            {
                // String != compares values, so assigning equal text raises nothing. Changing null
                // to an empty string does raise an event.
                if (_notes != value)
                {
                    _notes = value;
                    OnPropertyChanged(nameof(Notes));

                }
            }
        }

        private int _engineId;
        /// <summary>
        /// Integer id with change notification. Its default is 0.
        /// </summary>
        public int EngineId
        {
            get { return _engineId; }
            set
            {
                if (_engineId != value)
                {
                    _engineId = value;
                    OnPropertyChanged(nameof(EngineId));
                }
            }
        }

        private string _profileId;
        /// <summary>
        /// String id with change notification, compared by value.
        /// </summary>
        public string ProfileId
        {
            get { return _profileId; }
            set
            {
                if (_profileId != value)
                {
                    _profileId = value;
                    OnPropertyChanged(nameof(ProfileId));
                }
            }
        }

        /// <summary>
        /// Set per instance from the platform at construction. On iOS items start expanded.
        /// </summary>
        private bool _expanded = Device.RuntimePlatform == Device.iOS;
        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                if (_expanded != value)
                {
                    _expanded = value;
                    OnPropertyChanged(nameof(Expanded));
                }
            }
        }

        private int _hours;
        /// <summary>
        /// Integer with change notification. Its default is 0.
        /// </summary>
        public int Hours
        {
            get { return _hours; }
            set
            {
                if (_hours != value)
                {
                    _hours = value;
                    OnPropertyChanged(nameof(Hours));
                }
            }
        }

        public string SourceId { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
