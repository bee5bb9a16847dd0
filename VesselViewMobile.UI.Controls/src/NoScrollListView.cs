/*
 * Subclasses ListView without adding any members or behavior.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Common
{
    public class NoScrollListView : ListView
    {
        public NoScrollListView()
            : base()
        {

        }
    }
}
