/*
 * Fills the fuel moment's labels in code whenever the binding context changes, instead of using
 * XAML bindings. The boat name comes from a repository lookup by the moment's boat profile id. The
 * starting fuel and the adjustment are converted from liters into the user's unit with one
 * decimal.
 */
using VesselViewMobile.Core.Fuel;
using GenericDataAccess;
using GenericDataAccess.Moments;
using GenericDataAccess.Profile;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.History.EventDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MomentDetail_Fuel : ContentView
    {
        public MomentDetail_Fuel()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var fuelMoment = BindingContext as IFuelMoment;
            string fuelUnit = FuelUnitConverters.GetFuelUOM();

            // A null or non-fuel context leaves the labels as they were.
            if (fuelMoment == null)
                return;

            IBoatProfile boat = DependencyService.Get<IRepositoryHelper > ().GetByKey<IBoatProfile>(fuelMoment.RealmBoatProfileId);
            // If no boat profile is found, the label text is set to null.
            BoatNameLabel.Text = boat?.BoatName;
            StartingFuelLabel.Text = FuelUnitConverters.ConvertLitersToDisplayDouble(fuelMoment.StartingFuelLiters, 1) + fuelUnit;

            double locFuelAdj = FuelUnitConverters.ConvertLitersToDisplayDouble(fuelMoment.FuelAdjustmentLiters, 1);
            // A plus sign is added only for zero or positive values; for example 12.5 shows as
            // "+12.5" and -3 as "-3", each followed by the unit.
            FuelAdjustmentLabel.Text = (locFuelAdj >= 0 ? "+" : "") + locFuelAdj + (fuelUnit);
        }
    }
}
