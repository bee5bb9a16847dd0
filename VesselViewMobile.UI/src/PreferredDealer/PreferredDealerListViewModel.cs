/*
 * Loads the current user's preferred dealers from the repository, wraps each one in a
 * DisplayDealer for binding, and exposes whether any exist. When RedirectIfNoDealers is set and
 * the load comes back empty, it clears the flag and pushes the dealer search page; the
 * find-dealers command pushes the same page directly. Page_Appearing triggers a reload each time
 * it is called.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using GenericDataAccess;
using GenericDataAccess.Dealer;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Core;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Cloud.Models;

namespace VesselViewMobile.UI.Features.PreferredDealer
{
    public class PreferredDealerListViewModel : BaseViewModel
    {

        /// <summary>
        /// Resolved once when the view model is constructed; it supplies the user id that scopes
        /// the repository query.
        /// </summary>
        private readonly ICloudService _cloudService = DependencyService.Get<ICloudService>();

        private ObservableCollection<DisplayDealer> _dealers;

        /// <summary>
        /// A one-shot flag read by GetPreferredDealers; both paths that navigate to the search page
        /// clear it.
        /// </summary>
        public bool RedirectIfNoDealers { get; set; }

        public PreferredDealerListViewModel()
        {
            FindDealersCommand = new Command(async () => await FindDealersCommandExecute());
        }

        public string Title => AppResources.MyPreferredDealers;

        public ObservableCollection<DisplayDealer> PreferredDealers
        {
            get { return _dealers; }
            set
            {
                _dealers = value;
                OnPropertyChanged(nameof(PreferredDealers));
            }
        }

        private bool _hasPreferredDealers;

        public bool HasPreferredDealers
        {
            get => _hasPreferredDealers;
            set
            {
                // Change notification is raised only when the value actually flips.
                if (value != _hasPreferredDealers)
                {
                    _hasPreferredDealers = value;
                    OnPropertyChanged(nameof(HasPreferredDealers));
                }
            }
        }

        public ICommand FindDealersCommand { get; set; }

        public async Task GetPreferredDealers()
        {
            try
            {
                var repository = DependencyService.Get<IRepositoryHelper>();

                var preferredDealers = repository.GetAllFromRepository<IPreferredDealer>(_cloudService.UserId, false);

                
                // Each load replaces the whole collection, so the setter's change notification
                // rebinds the list.
                PreferredDealers = new ObservableCollection<DisplayDealer>(preferredDealers.Select(dealer => new DisplayDealer(dealer)).ToList());

                HasPreferredDealers = PreferredDealers.Count > 0;

                // For example, with the flag set and zero dealers, the flag is cleared before
                // navigating, so a later reload on this page does not push the search page a
                // second time.
                if (RedirectIfNoDealers)
                {
                    if (PreferredDealers.Count == 0)
                    {
                        RedirectIfNoDealers = false;
                        var dealerListPage = new DealerListPage(new DealerListViewModel());
                        await Application.Current.MainPage.Navigation.PushAsync(dealerListPage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one during navigation, is logged and not rethrown, so
                // callers awaiting this method never see it.
                Core.DeviceInfo.SystemLog.Instance.Error("PreferredDealerListViewModel.GetPreferredDealers: " + ex.Message);
            }
        }
        async Task FindDealersCommandExecute()
        {
            // Clears redirection so that returning from the search page does not trigger another
            // automatic push.
            RedirectIfNoDealers = false;
            var dealerListPage = new DealerListPage(new DealerListViewModel());
            await Application.Current.MainPage.Navigation.PushAsync(dealerListPage);
        }
        public async Task Page_Appearing()
        {
            await GetPreferredDealers();
        }
    }
}
