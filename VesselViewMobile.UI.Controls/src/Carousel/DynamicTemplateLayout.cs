using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Carousel
{
    /// <summary>
    /// The carousel's item template: shows the View of the ICarouselViewModel it is bound to.
    /// </summary>
    public class DynamicTemplateLayout : ContentView
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Content = (BindingContext as ICarouselViewModel)?.View;
        }
    }
}
