using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace VesselViewMobile.UI.Features.Fuel
{
    [XamlFilePath( "Features/Fuel/FuelInfoPageOLD.xaml" )]
    public partial class FuelInfoPage : ContentPage
    {
        /// <summary>
        /// Layout comes from FuelInfoPageOLD.xaml, the path named in the attribute.
        /// </summary>
        public FuelInfoPage( )
        {
            InitializeComponent();
        }
    }
}
