/*
 * A content view whose layout comes entirely from its compiled XAML; the constructor only loads
 * that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Feedback
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackView : ContentView
    {
        public FeedbackView()
        {
            InitializeComponent();
        }
    }
}
