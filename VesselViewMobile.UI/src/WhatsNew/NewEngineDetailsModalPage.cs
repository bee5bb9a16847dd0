using GenericDataAccess;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Popups;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.WhatsNew
{
    /// <summary>
    /// The one-time "what's new" note on the engine pages: more sensor pages can now be added.
    /// Closing it stores that it was seen, so the engine page does not show it again.
    /// </summary>
    public class NewEngineDetailsModalPage : ModalAlertPage
    {
        /// <summary>
        /// The stored property the engine page reads before showing this popup.
        /// </summary>
        public const string SeenProperty = "WHATSNEW_POPUP_MoreSensors";

        public NewEngineDetailsModalPage()
            : base(AppResources.New, AppResources.AddNewPage, AppResources.OK, MarkSeen, false)
        {
        }

        static void MarkSeen()
        {
            DependencyService.Get<IRepositoryHelper>().SetProperty(SeenProperty, "true");
        }
    }
}
