/*
 * Extends TKCustomMapPin with phone, location text and URL; each setter raises OnPropertyChanged
 * with the property's name so bindings refresh.
 */
using TK.CustomMap;

namespace VesselViewMobile.Core.Map
{
    public class PoiPinWithPhone : TKCustomMapPin
    {
        private string _phone;
        private string _location;
        private string _url;


        /// <summary>
        /// Every set raises the notification, even when the value is unchanged, since there is no
        /// equality check.
        /// </summary>
        public string Phone
        {
            get
            {
                return _phone;
            }
            set
            {
                _phone = value;
                OnPropertyChanged("Phone");
            }
        }

        public string Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                OnPropertyChanged("Location");
            }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; OnPropertyChanged("Url"); }
        }
    }
}
