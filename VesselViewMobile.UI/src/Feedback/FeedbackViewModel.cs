/*
 * An empty view model with only a parameterless constructor. It has no properties or commands, so
 * bindings against it resolve to nothing.
 */
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Helpers;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace VesselViewMobile.UI.Features.Feedback
{
    public class FeedbackViewModel
    {
        public FeedbackViewModel()
        { 
        }
    }
}
