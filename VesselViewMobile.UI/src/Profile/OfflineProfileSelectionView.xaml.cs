/*
 * A Xamarin.Forms content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Profile
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class OfflineProfileSelectionView : ContentView
  {
    public OfflineProfileSelectionView()
    {
      // Creates the controls declared in the paired XAML.
      InitializeComponent();
    }
  }
}
