/*
 * Code-behind for the checklist list: it keeps rows from staying selected and routes the delete
 * context action to the view model's RemoveList.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VesselViewMobile.UI.ViewModels;
using GenericDataAccess.Checklist;

namespace VesselViewMobile.UI.Features.Checklists
{
	public partial class CheckListMainView : ContentView
	{
        private CheckListMainViewModel _vm;

		public CheckListMainView (CheckListMainViewModel vm)
		{
            _vm = vm;
			InitializeComponent ();
            Checklist.ItemSelected += Checklist_ItemSelected;
		}

        private void Checklist_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null raises ItemSelected again with null; this return ends
            // that second call.
            if (e.SelectedItem == null) return;

            (sender as ListView).SelectedItem = null;
        }


        void ContextDeleteOnClicked(System.Object sender, System.EventArgs e)
        {
            _vm.RemoveList((sender as MenuItem).CommandParameter as IMasterChecklist);
        }
	}
}
