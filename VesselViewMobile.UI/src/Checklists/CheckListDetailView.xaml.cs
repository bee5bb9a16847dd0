/*
 * Shows one checklist's items and hands row taps and context-menu deletes to the view model passed
 * in. A tapped row goes to the view model's tap command, then the selection is cleared so the same
 * row can be tapped again.
 */
using System;
using GenericDataAccess.Checklist;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.UI.ViewModels;

namespace VesselViewMobile.UI.Features.Checklists
{
	public partial class CheckListDetailView : ContentView
	{
        private CheckListDetailViewModel _vm;

		public CheckListDetailView (CheckListDetailViewModel vm)
		{
            _vm = vm;
			InitializeComponent ();

            CheckList.ItemSelected += CheckList_ItemSelected;
		}

        private void CheckList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with null, and that second call
            // must be ignored.
            if (e.SelectedItem == null) return;
            _vm.CheckTapCommand.Execute(e.SelectedItem);
            ((ListView)sender).SelectedItem = null;
        }

        void ContextDeleteOnClicked(System.Object sender, System.EventArgs e)
        {
            // The menu item's command parameter carries the row's display item, which the view
            // model removes.
            _vm.RemoveItem((sender as MenuItem).CommandParameter as DisplayChecklistItem);
        }
	}
}
