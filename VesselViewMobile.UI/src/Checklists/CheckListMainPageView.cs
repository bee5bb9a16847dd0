/*
 * Wraps a CheckListMainView around the given view model on a black background, sharing the same
 * BindingContext. It records a navigation metric each time one of these views is constructed,
 * rather than each time it is shown.
 */
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;
using static VesselViewMobile.Core.AppCenter.MetricsManager;

namespace VesselViewMobile.UI.Features.Checklists
{
    public class CheckListMainPageView : ContentView
    {
        private CheckListMainViewModel _vm;

        public CheckListMainPageView(CheckListMainViewModel vm)
        {
            _vm = vm;
            BindingContext = _vm;
            BuildUI();
            MetricsManager.TrackEvent(eEventCategory.navigation, "Checklist Page");
        }
        private void BuildUI()
        {
            var content = new CheckListMainView(_vm);
            content.BindingContext = BindingContext;
            content.BackgroundColor = Color.Black;
            Content = content;
        }
    }
}
