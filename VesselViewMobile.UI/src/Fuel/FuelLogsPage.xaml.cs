/*
 * Fuel logs page whose layout and bindings come entirely from the XAML that InitializeComponent
 * loads in the constructor.
 */
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Module;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using VesselViewMobile.Core;

namespace VesselViewMobile.UI.Features.Fuel
{
    public partial class FuelLogsPage : ContentPage
    {
        public FuelLogsPage( )
        {
            InitializeComponent();
        }

    }
}
