/*
 * Wraps a FeedbackView in a page and hands it the supplied view model as its binding context. The
 * view is built once, in the constructor.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Feedback
{
    public class FeedbackPage : ContentPage
    {
        FeedbackViewModel _vm;

        public FeedbackPage(FeedbackViewModel vm)
        {
            _vm = vm;

            BindingContext = _vm;
            BuildUI();
        }

        private void BuildUI()
        {
            var view = new FeedbackView {BindingContext = this.BindingContext};
            Content = view;
        }
    }
}
