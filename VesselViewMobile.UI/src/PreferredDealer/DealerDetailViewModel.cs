/*
 * Holds one dealer for the detail screen and fills its list fields from the cloud service when the
 * page appears. GetDealerInfo copies five lists from the fetched record onto the existing Dealer
 * object. It then raises change notifications for the five display strings built from those lists
 * and clears IsWorking, which starts as true.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;
using VesselViewMobile.UI.ViewModels;

namespace VesselViewMobile.UI.Features.PreferredDealer
{
    public class DealerDetailViewModel : BaseViewModel
    {
        public DisplayDealer Dealer { get; set; }

        public bool IsWorking
        {
            get => _isWorking;
            set
            {
                _isWorking = value;
                OnPropertyChanged(nameof(IsWorking));
            }
        }

        /// <summary>
        /// These strings are recomputed from Dealer on every read and raise no notification of
        /// their own, which is why GetDealerInfo raises one for each.
        /// </summary>
        public string SalesList { get => ConvertListToDisplayString(Dealer.Sales); }
        public string AmenitiesList { get => ConvertListToDisplayString(Dealer.Amenities); }
        public string LanguagesList { get => ConvertListToDisplayString(Dealer.SpokenLanguages); }
        public string ServicesList { get => ConvertListToDisplayString(Dealer.Services); }
        public string BoatList { get => ConvertListToDisplayString(Dealer.BoatBrands); }


        /// <summary>
        /// Starts true so the screen shows as busy until the first fetch completes.
        /// </summary>
        private bool _isWorking = true;

        public DealerDetailViewModel(DisplayDealer dealer)
        {
            Dealer = dealer;
        }

        public async Task GetDealerInfo()
        {
            var cloudService = DependencyService.Get<ICloudService>();
            var getDealerResult = await cloudService.GetDealerById(Dealer.Id);

            Dealer.Sales = getDealerResult.Sales;
            Dealer.Amenities = getDealerResult.Amenities;
            Dealer.SpokenLanguages = getDealerResult.SpokenLanguages;
            Dealer.Services = getDealerResult.Services;
            Dealer.BoatBrands = getDealerResult.BoatBrands;

            OnPropertyChanged(nameof(SalesList));
            OnPropertyChanged(nameof(AmenitiesList));
            OnPropertyChanged(nameof(LanguagesList));
            OnPropertyChanged(nameof(ServicesList));
            OnPropertyChanged(nameof(BoatList));
            IsWorking = false;
        }
        
        /// <summary>
        /// Because this is async void the page cannot await it, and it returns before the dealer
        /// info arrives.
        /// </summary>
        public async void Page_Appearing()
        {
           await GetDealerInfo();
        }

        /// <summary>
        /// Puts each item on its own line, with a newline after the last one too: ["A","B"] gives
        /// "A\nB\n". A null or empty list gives the NA resource followed by a newline.
        /// </summary>
        private string ConvertListToDisplayString(List<string> list)
        {
            var sb = new StringBuilder();

            if (list != null && list.Count > 0)
            {
                foreach (var value in list)
                {
                    sb.AppendLine(value);
                }
            }
            else
            {
                sb.Clear();
                sb.AppendLine(AppResources.NA);
            }

            return sb.ToString();
        }
    }
}
