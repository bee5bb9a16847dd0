using System.Windows.Input;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Common
{
    /// <summary>
    /// A generic toggle button control that switches beteen the visual cue images.
    /// </summary>
    public class MultiStateButton : ContentView
    {
        /// <summary>
        /// Bindable property for the button's ICommand
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command),
                typeof(ICommand),
                typeof(MultiStateButton),
                default(ICommand),
                BindingMode.TwoWay);

        /// <summary>
        /// Bindable property for the button's ICommandParameter
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter),
                typeof(object),
                typeof(MultiStateButton),
                default(object),
                BindingMode.TwoWay);

        /// <summary>
        /// Bindable property that reflects the status of the button
        /// </summary>
        public static readonly BindableProperty ChangeStateProperty =
            BindableProperty.Create(nameof(ChangeState),
                typeof(ButtonState),
                typeof(MultiStateButton),
                ButtonState.empty,
                BindingMode.TwoWay,
                null,
                null,
                null,
                null,
                null);

        /// <summary>
        /// Bindable property to specify to animation the button state change
        /// </summary>
        public static readonly BindableProperty AnimateProperty =
            BindableProperty.Create(nameof(Animate),
                typeof(bool),
                typeof(MultiStateButton),
                default(bool),
                BindingMode.TwoWay,
                null,
                null,
                null,
                null,
                null);

        /// <summary>
        /// Bindable property for the image that is used in the empty state
        /// </summary>
        public static readonly BindableProperty EmptyImageProperty =
            BindableProperty.Create(nameof(EmptyImage),
                typeof(ImageSource),
                typeof(MultiStateButton),
                default(ImageSource),
                BindingMode.TwoWay,
                null,
                null,
                null,
                null,
                null);

        /// <summary>
        /// Bindable property for the image that is used in the good state
        /// </summary>
        public static readonly BindableProperty GoodImageProperty =
            BindableProperty.Create(nameof(GoodImage),
                typeof(ImageSource),
                typeof(MultiStateButton),
                default(ImageSource),
                BindingMode.TwoWay);

        /// <summary>
        /// Bindable property for the image that is used in the warning state
        /// </summary>
        public static readonly BindableProperty WarningImageProperty =
            BindableProperty.Create(nameof(WarningImage),
                typeof(ImageSource),
                typeof(MultiStateButton),
                default(ImageSource),
                BindingMode.TwoWay,
                null,
                null,
                null,
                null,
                null);

        /// <summary>
        /// Bindable property for the image that is used in the error state
        /// </summary>
        public static readonly BindableProperty ErrorImageProperty =
            BindableProperty.Create(nameof(ErrorImage),
                typeof(ImageSource),
                typeof(MultiStateButton),
                default(ImageSource),
                BindingMode.TwoWay,
                null,
                null,
                null,
                null,
                null);

        private ICommand _toggleCommand;

        private Image _toggleImage;

        /// <summary>
        /// All state lives in the bindable properties, so a new button starts in ButtonState.empty
        /// with no command, no images and Animate false until values are set or bound.
        /// </summary>
        public MultiStateButton()
        {
            this.Initialize();
        }

        /// <summary>
        /// Runs from the constructor, before the control has a parent or inherited binding context,
        /// so nothing here can rely on bound values.
        /// </summary>
        private void Initialize()
        {
            _toggleImage = new Image { Aspect = Aspect.AspectFit, InputTransparent = true };
            _toggleCommand = new Command(OnTapped);
            Content = _toggleImage;
            GestureRecognizers.Add(new TapGestureRecognizer { Command = _toggleCommand });
        }

        /// <summary>
        /// A tap steps to the next state (empty, good, warning, error, then empty again) and then
        /// runs Command with CommandParameter. A disabled button ignores the tap.
        /// </summary>
        private void OnTapped()
        {
            if (!IsEnabled)
            {
                return;
            }

            ChangeState = (ButtonState)(((int)ChangeState + 1) % 4);

            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }

        /// <summary>
        /// Shows the image of the current state whenever the state or an image changes.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (_toggleImage == null)
            {
                return;
            }

            if (propertyName == ChangeStateProperty.PropertyName || propertyName == EmptyImageProperty.PropertyName ||
                propertyName == GoodImageProperty.PropertyName || propertyName == WarningImageProperty.PropertyName ||
                propertyName == ErrorImageProperty.PropertyName)
            {
                _toggleImage.Source = StateImage(ChangeState);

                if (propertyName == ChangeStateProperty.PropertyName && Animate)
                {
                    Pulse();
                }
            }
        }

        private async void Pulse()
        {
            await _toggleImage.ScaleTo(0.8, 50);
            await _toggleImage.ScaleTo(1, 50);
        }

        private ImageSource StateImage(ButtonState state)
        {
            switch (state)
            {
                case ButtonState.good:
                    return GoodImage;
                case ButtonState.warning:
                    return WarningImage;
                case ButtonState.error:
                    return ErrorImage;
                default:
                    return EmptyImage;
            }
        }

        /// <summary>
        /// Called when the control is attached to or removed from a parent; on removal Parent is
        /// null.
        /// </summary>
        protected override void OnParentSet()
        {
        }

        /// <summary>
        /// Gets and sets the Command property of the button.
        /// </summary>
        public ICommand Command
        {
            get
            {
                // Defaults to null, so callers must check it before calling CanExecute or Execute.
                return (ICommand)this.GetValue(CommandProperty);
            }

            set
            {
                // The property is two-way, so a value set here is also pushed back to a bound
                // source.
                this.SetValue(CommandProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the Command parameter.
        /// </summary>
        public object CommandParameter
        {
            get
            {
                // Defaults to null when no parameter is bound.
                return this.GetValue(CommandParameterProperty);
            }

            set
            {
                this.SetValue(CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the Toggle status.
        /// </summary>
        public ButtonState ChangeState
        {
            get
            {
                // The property is declared as ButtonState, so this unboxing cast matches the
                // stored type; an unset button reads ButtonState.empty.
                return (ButtonState)this.GetValue(ChangeStateProperty);
            }

            set
            {
                // Two-way, so setting the state from code also updates the bound view model;
                // setting the value it already holds raises no change notification.
                this.SetValue(ChangeStateProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the Animate property.
        /// </summary>
        public bool Animate
        {
            get
            {
                // Defaults to false.
                return (bool)this.GetValue(AnimateProperty);
            }

            set
            {
                this.SetValue(AnimateProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the EmptyImage property.
        /// </summary>
        public ImageSource EmptyImage
        {
            get
            {
                // Each state image defaults to null until it is set or bound.
                return (ImageSource)GetValue(EmptyImageProperty);
            }

            set
            {
                SetValue(EmptyImageProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the GoodImage property.
        /// </summary>
        public ImageSource GoodImage
        {
            get
            {
                return (ImageSource)GetValue(GoodImageProperty);
            }

            set
            {
                SetValue(GoodImageProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the WarningImage property.
        /// </summary>
        public ImageSource WarningImage
        {
            get
            {
                return (ImageSource)GetValue(WarningImageProperty);
            }

            set
            {
                SetValue(WarningImageProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the ErrorImage property.
        /// </summary>
        public ImageSource ErrorImage
        {
            get
            {
                return (ImageSource)GetValue(ErrorImageProperty);
            }

            set
            {
                SetValue(ErrorImageProperty, value);
            }
        }
    }
}
