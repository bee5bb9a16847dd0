/*
 * Builds, in the constructor, a transparent carousel panel holding one bold, centered label whose
 * text is bound by path to Title. The label shows a title only when the panel's inherited binding
 * context has a Title property. Title raises no change notification, so a later assignment is not
 * pushed to the label. PreviewTitleView is a separate red-backed view with a similar label.
 */
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using VesselViewMobile.UI.Controls.Carousel;

namespace VesselViewMobile.UI.Features.Preview
{
    public class PreviewTitleViewModel : BaseViewModel, ICarouselViewModel
    {
        ContentView _current;

        public ContentView View
        {
            get => _current;
            set
            {
                _current = value;
                OnPropertyChanged(nameof(View));
            }
        }

        public bool IsScrollLocked { get; set; }

        public string Title { get; set; }

        public PreviewTitleViewModel()
        {
            BuildView();
        }

        private void BuildView()
        {
            var content = new ContentView { BackgroundColor = Color.Transparent };

            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = 30.0
            };
            // nameof keeps the binding path in step with the property name if Title is renamed.
            label.SetBinding(Label.TextProperty, nameof(Title));

            content.Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Children = {
                       label
                   }
            };
            _current = content;
        }

        public void CleanUp()
        {

        }
    }

    /// <summary>
    /// Red-backed view with a centered, 50-unit-high label bound to the Title of whatever binding
    /// context it inherits.
    /// </summary>
    public class PreviewTitleView : ContentView
    {
        public PreviewTitleView()
        {
            BackgroundColor = Color.Red;

            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                HeightRequest = 50
            };
            label.SetBinding(Label.TextProperty, "Title");

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Children = {
                       label
                   }
            };

        }
    }
}
