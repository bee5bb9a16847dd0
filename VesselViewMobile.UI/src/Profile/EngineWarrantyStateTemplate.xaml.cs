/*
 * Reusable view exposing a bindable warranty state string; its layout is loaded from compiled XAML
 * in the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Profile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EngineWarrantyStateTemplate : ContentView
	{
        /// <summary>
        /// Defaults to empty and binds two-way, so values set here flow back to the source.
        /// </summary>
        public static readonly BindableProperty WarrantyStateProperty =
            BindableProperty.Create("WarrantyState", typeof(string), typeof(EngineWarrantyStateTemplate), string.Empty, BindingMode.TwoWay);
        public string WarrantyState
        {
            get { return (string)GetValue(WarrantyStateProperty); }
            set { SetValue(WarrantyStateProperty, value); }
        }

		public EngineWarrantyStateTemplate()
		{
			InitializeComponent();
        }
	}
}
