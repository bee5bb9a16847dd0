/*
 * Hosts the checklist item editor for one view model. The page builds a CheckListDetailView when
 * it is constructed. When it disappears, it lets the view model broadcast what changed and then
 * tears the view down. If it appears again, it rebuilds the view from the BindingContext, which is
 * still set.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.UI.Controls.Common;
namespace VesselViewMobile.UI.Features.Checklists
{
    public class CheckListDetailPage : KeyboardShiftingPage
    {
        private CheckListDetailViewModel _vm;

        public CheckListDetailPage(CheckListDetailViewModel vm)
        {
            _vm = vm;
            BindingContext = _vm;
            BuildUI();
            BackgroundColor = Color.Black;
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        private void BuildUI()
        {
            var content = new CheckListDetailView(_vm);
            content.BindingContext = _vm;
            Content = content;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_vm == null)
                _vm = BindingContext as CheckListDetailViewModel;
            if (Content == null && _vm != null)
                BuildUI();
            MetricsManager.TrackEvent(eEventCategory.navigation, "Checklist Items Page");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _vm.SendChangeMessages();
            _vm = null;
            Content = null;
            GC.Collect(0);
        }
    }
}
