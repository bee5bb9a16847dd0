/*
 * A Label shows Text and passes taps through, and the view's own tap recognizer calls OnTapped,
 * which runs the bound Command only after checking IsEnabled and CanExecute; the control never
 * listens to CanExecuteChanged and asks only when tapped.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Common
{
    /// <summary>
    /// A red button drawn as a ContentView: a tap anywhere on it runs Command with
    /// CommandParameter. Gesture recognizers added to it (as XAML does) fire as well.
    /// </summary>
    public class ContentViewButton : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ContentViewButton), null);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ContentViewButton), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ContentViewButton), null);

        private readonly Label _label;

        public ContentViewButton()
        {
            // InputTransparent lets a tap on the text reach the recognizer on this view instead of
            // stopping at the label.
            _label = new Label
            {
                TextColor = Color.White,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                InputTransparent = true
            };
            // The binding's source is this control, so Text shows even when the BindingContext is
            // a view model.
            _label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));

            BackgroundColor = Color.FromHex("#EB1C24");
            Padding = new Thickness(10);
            Content = _label;

            // The recognizer runs an inner Command wrapping OnTapped, not the bound Command, so a
            // Command set or replaced later is still the one used.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(OnTapped)
            });
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// A disabled button, or a command that cannot run, ignores the tap.
        /// </summary>
        private void OnTapped()
        {
            // IsEnabled is tested first; with a null Command the tap does nothing.
            if (IsEnabled && Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
