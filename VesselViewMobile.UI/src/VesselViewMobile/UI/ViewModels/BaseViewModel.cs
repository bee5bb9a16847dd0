/*
 * Base for view models: it sends property change notifications to bindings, holds busy state and
 * navigation, and stores the tap lock state that TapLockExtensions reads and writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;

namespace VesselViewMobile.UI.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged, ITapLock
    {
        #region Core INotify stuff

        bool _isBusy;

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                // IsBusy notifies on every set, even when the value is unchanged.
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public INavigation Navigation
        {
            get;
            set;
        }

        /// <summary>
        /// The default initialization completes at once; derived view models can override it to
        /// load using the arguments.
        /// </summary>
        internal virtual Task Initialize(params object[] args)
        {
            return Task.FromResult(0);
        }

        protected void SetObservableProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            // When the new value equals the old one, the field and notification are skipped, so
            // setting the same value twice notifies only once.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(propertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged == null)
            {
                return;
            }

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion  // Core INotify stuff

        public TapLockVars TapLockVars { get; set; }
    }
}
