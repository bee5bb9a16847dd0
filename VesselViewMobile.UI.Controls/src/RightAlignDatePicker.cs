/*
 * Subclasses DatePicker without adding any members or behavior.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Common
{
    public class RightAlignDatePicker : DatePicker
    {
        public RightAlignDatePicker() { }
    }
}
