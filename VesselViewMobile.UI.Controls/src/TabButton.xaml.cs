/*
 * A tab-style view that raises Clicked when tapped and copies its bindable Text, TextColor and
 * IsCurrentTab values onto the tabLabel and tabBoxView elements created by InitializeComponent.
 * The constructor attaches the tap recognizer. OnPropertyChanged pushes each later change of those
 * three properties to the matching child element.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Controls.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabButton : ContentView
    {
        public TabButton()
        {
            var tabGesture = new TapGestureRecognizer();
            // This uses the Action<object> overload, so OnClicked receives the recognizer's
            // command parameter, which is null because none is set.
            tabGesture.Command = new Command(OnClicked);
            GestureRecognizers.Add(tabGesture);

            // This creates tabLabel and tabBoxView, which OnPropertyChanged writes to.
            InitializeComponent();
        }

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                "Text",
                typeof(string),
                typeof(TabButton),
                null
            );

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(
                "TextColor",
                typeof(Color),
                typeof(TabButton),
                null
            );

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public static readonly BindableProperty IsCurrentTabProperty =
            BindableProperty.Create(
                "IsCurrentTab",
                typeof(bool),
                typeof(TabButton),
                null
            );

        public bool IsCurrentTab
        {
            get { return (bool)GetValue(IsCurrentTabProperty); }
            set { SetValue(IsCurrentTabProperty, value); }
        }

        public event EventHandler Clicked;

        /// <summary>
        /// The sender argument is ignored. The event is always raised with this control as sender,
        /// and with no subscribers nothing happens.
        /// </summary>
        public void OnClicked(object sender)
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The incoming name is matched against each bindable property's name. A name that matches
        /// none is only passed to the base class.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == TextProperty.PropertyName)
            {
                tabLabel.Text = Text;
            }

            if (propertyName == TextColorProperty.PropertyName)
            {
                tabLabel.TextColor = TextColor;
            }

            if (propertyName == IsCurrentTabProperty.PropertyName)
            {
                // The box view is the current-tab marker. Setting IsCurrentTab to true shows it,
                // and false hides it.
                tabBoxView.IsVisible = IsCurrentTab;
            }
        }
    }
}
