// Stand-in for TK.CustomMap's TKCustomMapPin: a pin on the map, reporting changes to whatever shows it.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace TK.CustomMap
{
    public class TKCustomMapPin : INotifyPropertyChanged
    {
        Position _position;
        string _title;
        Point _anchor;
        bool _showCallout;
        ImageSource _image;
        Color _defaultPinColor;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each pin has its own id, so pins can be told apart whatever they show.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        public Position Position
        {
            get => _position;
            set => Set(ref _position, value);
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public Point Anchor
        {
            get => _anchor;
            set => Set(ref _anchor, value);
        }

        public bool ShowCallout
        {
            get => _showCallout;
            set => Set(ref _showCallout, value);
        }

        public ImageSource Image
        {
            get => _image;
            set => Set(ref _image, value);
        }

        public Color DefaultPinColor
        {
            get => _defaultPinColor;
            set => Set(ref _defaultPinColor, value);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
