using System;
using System.Collections.Generic;
using System.Linq;
using GenericDataAccess.Moments;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Moment
{
    /// <summary>
    /// Modal list of the buoy types. Picking one sets it on the moment being captured and closes
    /// the page; Cancel closes it and keeps the hazard as it was.
    /// </summary>
    public class PopupHazardPage : ContentPage
    {
        private readonly MomentCaptureViewModel _vm;

        public PopupHazardPage(MomentCaptureViewModel vm)
        {
            _vm = vm;
            BackgroundColor = Color.Black;

            var hazards = new ListView
            {
                BackgroundColor = Color.Black,
                ItemTemplate = new DataTemplate(typeof(BuoyCell)),
                ItemsSource = Enum.GetValues(typeof(HazardType)).Cast<HazardType>().Select(t => new Hazard(t, t.ToString())).ToList()
            };
            hazards.ItemSelected += OnHazardSelected;

            var cancel = new Button { Text = AppResources.Cancel };
            cancel.Clicked += async (sender, e) => await Application.Current.MainPage.Navigation.PopModalAsync();

            Content = new StackLayout { Children = { hazards, cancel } };
        }

        private async void OnHazardSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is Hazard hazard))
                return;

            // Set through the list property: setting SelectedHazard would open this page again.
            _vm.HazardBuoyImage = new List<Hazard> { hazard };
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
