/*
 * A tap reaches the TapGestureRecognizer on the view itself and runs ToggleCommand. OnToggle flips
 * Checked, which raises Checked's change callback and swaps the image, and only then runs the
 * outer Command. Checked and both image properties call UpdateImage on change, so they can be set
 * in any order and the picture still matches the state. Checked defaults to two-way binding, so a
 * flip from a tap is written back to the bound source.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Common
{
    /// <summary>
    /// An image button with two looks: a tap flips Checked, shows the matching image and then runs
    /// Command with CommandParameter.
    /// </summary>
    public class ToggleButton : ContentView
    {
        /// <summary>
        /// With TwoWay as the default, a Checked binding needs no explicit mode for taps to update
        /// the view model.
        /// </summary>
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(ToggleButton), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ToggleButton)bindable).UpdateImage());

        public static readonly BindableProperty CheckedImageProperty =
            BindableProperty.Create(nameof(CheckedImage), typeof(ImageSource), typeof(ToggleButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ToggleButton)bindable).UpdateImage());

        public static readonly BindableProperty UnCheckedImageProperty =
            BindableProperty.Create(nameof(UnCheckedImage), typeof(ImageSource), typeof(ToggleButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ToggleButton)bindable).UpdateImage());

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ToggleButton), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ToggleButton), null);

        private readonly Image _image;

        public ToggleButton()
        {
            ToggleCommand = new Command(OnToggle);
            // InputTransparent lets touches pass through the image to the recognizer attached to
            // the ContentView; without it the image could take the tap.
            _image = new Image { Aspect = Aspect.AspectFit, InputTransparent = true };
            Content = _image;
            // The recognizer runs the same ToggleCommand that code may call, so tapping and
            // calling from code behave the same way.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = ToggleCommand });
        }

        /// <summary>
        /// What a tap runs; code may run it too, to toggle as if tapped.
        /// </summary>
        public ICommand ToggleCommand { get; }

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        public ImageSource CheckedImage
        {
            get { return (ImageSource)GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }

        public ImageSource UnCheckedImage
        {
            get { return (ImageSource)GetValue(UnCheckedImageProperty); }
            set { SetValue(UnCheckedImageProperty, value); }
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
        /// A disabled button neither toggles nor runs its command.
        /// </summary>
        private void OnToggle()
        {
            // IsEnabled is checked here because the recognizer still fires on a disabled view.
            if (!IsEnabled)
            {
                return;
            }

            // Checked flips before the command runs, so the image and any bound source already
            // hold the new state when the command executes.
            Checked = !Checked;

            // When CanExecute is false only the command is skipped; the flip and the image change
            // have already happened.
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }

        private void UpdateImage()
        {
            // UpdateImage first runs on a property change, not in the constructor, so the image
            // stays empty until Checked or an image is set.
            _image.Source = Checked ? CheckedImage : UnCheckedImage;
        }
    }
}
