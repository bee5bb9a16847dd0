/*
 * Code-behind for a sync detail view that turns a tapped list row into a run of that row's
 * TapCommand, then clears the selection.
 */
using VesselViewMobile.UI.Features.Sync.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Sync
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncDetailView : ContentView
    {
        public SyncDetailView()
        {
            InitializeComponent();
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this handler again with null, which this check
            // ignores, and lets the same row be tapped again.
            if (e.SelectedItem != null)
            {
                ((SyncDataItem)e.SelectedItem).TapCommand.Execute(null);
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
