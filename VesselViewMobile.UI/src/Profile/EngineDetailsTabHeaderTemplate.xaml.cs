/*
 * A Xamarin.Forms content view for an engine-details tab header, exposing a bindable active flag
 * and a bindable text string; the constructor builds its XAML-defined content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineDetailsTabHeaderTemplate : ContentView
    {
        /// <summary>
        /// Defaults to false, so a header is inactive until something binds or sets it; OneWay
        /// carries changes from the binding source into the view only.
        /// </summary>
        public static readonly BindableProperty IsActiveTabProperty =
            BindableProperty.Create(nameof(IsActiveTab),
                typeof(bool),
                typeof(EngineDetailsTabHeaderTemplate),
                defaultValue: false,
                BindingMode.OneWay);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text),
                typeof(string),
                typeof(EngineWarrantyStateTemplate),
                defaultValue: string.Empty,
                BindingMode.OneWay);

        /// <summary>
        /// Reads and writes go through GetValue and SetValue so bound values and local sets share
        /// one store.
        /// </summary>
        public bool IsActiveTab
        {
            get { return (bool)GetValue(IsActiveTabProperty); }
            set { SetValue(IsActiveTabProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public EngineDetailsTabHeaderTemplate()
        {
            // Builds the child elements declared in the companion XAML.
            InitializeComponent();
        }
    }
}
