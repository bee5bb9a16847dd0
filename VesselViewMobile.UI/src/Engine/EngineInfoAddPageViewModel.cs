/*
 * Backs the add-engine carousel page. The constructor creates the tap command first and then
 * creates the view, passing itself, so the view receives a binding context that already has its
 * command. A tap pushes an EngineDataSelectionPage onto the main navigation stack. Unlike the
 * detail model, setting View raises a change notification.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using System.Threading.Tasks;
using VesselViewMobile.UI.ViewModels;
using VesselViewMobile.UI.Features.Engine;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.Navigation;

namespace VesselViewMobile.UI.Features.Engine
{
    public class EngineInfoAddPageViewModel : BaseViewModel, ICarouselViewModel
    {
        private ICommand _addNewTapCommand;
        ContentView _current = null;

        public ICommand AddNewTapCommand
        {
            get { return _addNewTapCommand; }
            set
            {
                _addNewTapCommand = value;
                OnPropertyChanged("AddNewTapCommand");
            }
        }

        #region public properties
        public ContentView View
        {
            get { return _current; }
            set 
            {
                _current = value;
                OnPropertyChanged("View");
            }
        }
        public bool IsScrollLocked { get; set; }
        #endregion public properties

        public EngineInfoAddPageViewModel()
        {
            // The lambda awaits the navigation task, so a navigation exception surfaces in this
            // async delegate rather than being lost in an unobserved task.
            AddNewTapCommand = new Command(async () => await AddNewExexuted());
            View = new EngineInfoAddPageView(this);
        }

        private async Task AddNewExexuted()
        {
            // Passes -1 to EngineDataSelectionPage and pushes it with animation enabled.
            await Application.Current.MainPage.Navigation.PushAsync(new EngineDataSelectionPage(-1),true);
        }
        /// <summary>
        /// Nothing is subscribed or held open, so there is nothing to clean up.
        /// </summary>
        public void CleanUp()
        {
        }
    }
}
