/*
 * Holds one keyed group of items, exposing its key and, when the key is a DateTime, a display
 * string of it formatted with the pattern the device setting service returns for "g". The
 * constructor copies the items in and sets that string. Later changes to KeyViewDate raise
 * PropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using VesselViewMobile.Shared.Device;

namespace VesselViewMobile.Shared.Data
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        private string _keyViewDate;

        public K Key { private set; get; }

        public string KeyViewDate
        {
            get { return _keyViewDate; }

            set
            {
                // Only a changed value notifies, so assigning the same string twice raises one
                // event.
                if (_keyViewDate != value)
                {
                    _keyViewDate = value;
                    OnPropertyChanged("KeyViewDate");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // During construction no handler is attached yet, so the constructor's assignment
            // notifies no one.
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Device regional setting configuration
        /// <summary>
        /// Field initializers run before the constructor body, so the device's short date-time
        /// pattern is already resolved when the key is formatted.
        /// </summary>
        string DeviceTimeFormat = (DependencyService.Get<ISystemSetting>().GetDeviceTime_Format("g"));
        #endregion

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;

            // For any other key type, KeyViewDate stays null.
            if (typeof(K) == typeof(DateTime))
            {
                DateTime DATE_TIME = Convert.ToDateTime(key);
                KeyViewDate = DATE_TIME.ToString(DeviceTimeFormat);
            }

            // Adding to Items, the inner list, raises no CollectionChanged event per item.
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
