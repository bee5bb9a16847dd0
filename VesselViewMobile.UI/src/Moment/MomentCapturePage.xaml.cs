using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Moment
{
    /// <summary>
    /// Captures a new moment or edits a saved one, whichever the view model was built for.
    /// </summary>
    public partial class MomentCapturePage : ContentPage
    {
        private readonly MomentCaptureViewModel _vm;

        public MomentCapturePage(MomentCaptureViewModel vm)
        {
            _vm = vm;
            BindingContext = vm;
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The fish picture is sized for the orientation.
            _vm.OrientationChanged(width > height);
        }
    }
}
