/*
 * Forwards a tapped list row to the view model's CheckTapCommand, then clears the selection so the
 * same row can be tapped again.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Engine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineDataSelectionView : ContentView
    {

        private EngineDataSelectionViewModel _vm;

        public EngineDataSelectionView(EngineDataSelectionViewModel vm)
        {
            _vm = vm;

            InitializeComponent();

            DataList.ItemSelected += DataList_ItemSelected;
        }

        void DataList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with null, and this check
            // ignores that second call.
            if (e.SelectedItem == null) return;
            _vm.CheckTapCommand.Execute(e.SelectedItem);

            //Deselect the item
            ((ListView)sender).SelectedItem = null;
        }
    }
}
