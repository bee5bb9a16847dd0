using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Common
{
    /// <summary>
    /// A page whose content the platform renderer moves up while the on-screen keyboard covers
    /// the focused entry. Apart from its type it is a plain ContentPage.
    /// </summary>
    public class KeyboardShiftingPage : ContentPage
    {
    }
}
