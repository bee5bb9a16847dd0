/*
 * Code-behind for a resource dictionary whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Fuel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelResources : ResourceDictionary
    {
        public FuelResources()
        {
            // Adds the XAML-defined entries; skipping it leaves the dictionary empty.
            InitializeComponent();
        }
    }
}
