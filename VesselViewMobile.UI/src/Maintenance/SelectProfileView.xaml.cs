using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Maintenance
{
    /// <summary>
    /// Lists the ProfileList of its binding context; a tap runs the context's ProfileTapCommand
    /// with the tapped profile.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectProfileView : ContentPage
    {
        public SelectProfileView()
        {
            InitializeComponent();
        }
    }
}
