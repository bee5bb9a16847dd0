/*
 * Photo detail view whose layout and bindings all come from XAML; the code only loads it.
 */
using GenericDataAccess.Moments;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.History.EventDetails
{
	public partial class MomentDetail_Photo : ContentView
    {
        public MomentDetail_Photo()
        {
            InitializeComponent();
        }
	}
}
