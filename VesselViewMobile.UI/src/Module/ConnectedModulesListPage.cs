/*
 * Hosts the connected-modules list and ties module scanning to the page lifecycle. The page
 * creates the view model, shares it as the binding context of a ConnectedModulesListView, and sets
 * that view as its content. OnAppearing starts a scan. OnDisappearing stops the scan, unsubscribes
 * the view model and drops the content, so a returning instance gets a fresh view model.
 */
using Rg.Plugins.Popup.Services;
using System;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace VesselViewMobile.UI.Features.Module
{
    public class ConnectedModulesListPage : ContentPage
    {
        ConnectedModulesListViewModel _vm;

        public ConnectedModulesListPage()
        {
            _vm = new ConnectedModulesListViewModel();
            BindingContext = _vm;

            BuildUI();

            this.BackgroundColor = Color.Black;

            //iOS SafeArea at bottom
            this.On<iOS>().SetUseSafeArea(true);
        }

        private void BuildUI()
        {
            ConnectedModulesListView connectedModulesView = new ConnectedModulesListView(_vm);
            connectedModulesView.BindingContext = this.BindingContext;
            connectedModulesView.BackgroundColor = Color.Black;
            Content = connectedModulesView;
           
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Content is null only after OnDisappearing, so the first appearance keeps the
            // constructor's view model. As an async void override, exceptions from StartScan do
            // not reach the caller.
            if (Content == null)
            {
                _vm = new ConnectedModulesListViewModel();
                BindingContext = _vm;
                BuildUI();
            }
            await _vm.StartScan();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _vm.StopScan();
            _vm.UnsubscribeFromMessages();
            // The content is dropped when the page disappears; OnAppearing rebuilds it with a
            // new view model when this same page instance is shown again.
            Content = null;
            // Forces a collection right after the view and its view model are released.
            GC.Collect();
        }
    }
}
