/*
 * A grid that gives tap feedback and then runs a bindable Command with its CommandParameter. On a
 * tap it tints its background, shrinks to 95% and back, and restores the color before executing
 * the command. A static flag shared by every instance lets only one tap proceed at a time across
 * all these grids. The tap that took the flag re-arms it after a delay. Exceptions from the
 * animation or the command are logged and sent to App Center Crashes instead of propagating.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using VesselViewMobile.Core.DeviceInfo;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Common
{
    public class TapGestureGrid : Grid
    {
        /// <summary>
        /// This flag is static, so an accepted tap on any grid blocks taps on all grids until it is
        /// reset.
        /// </summary>
        private static bool _canExecute = true;

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(
                "Command",
                typeof(ICommand),
                typeof(TapGestureGrid),
                null
            );

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(
                "CommandParameter",
                typeof(object),
                typeof(TapGestureGrid),
                null
            );

        public static readonly BindableProperty TapColorProperty =
            BindableProperty.Create(
                "TapColor",
                typeof(Color),
                typeof(TapGestureGrid),
                Color.Default);

        /// <summary>
        /// This fallback tint is used when TapColor is left at Color.Default.
        /// </summary>
        private readonly Color _defaultTapColor = Color.FromHex("#804D4D4D");
        /// <summary>
        /// The background to restore after the tint. It is captured again at each accepted tap, so
        /// background changes made between taps are kept.
        /// </summary>
        private Color _ogColor;

        public TapGestureGrid()
        {
            _ogColor = BackgroundColor;
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = TransitionCommand
            });
        }

        /// <summary>
        /// A new Command is built on each read. The constructor reads it once.
        /// </summary>
        private ICommand TransitionCommand
        {
            get { return new Command(async () => await TapCommand()); }
        }

        private async Task TapCommand()
        {
            // This records whether this call took the flag, so a rejected tap never re-arms it
            // early.
            var acquired = false;
            try
            {
                if (_canExecute)
                {
                    _canExecute = false;
                    acquired = true;
                    _ogColor = BackgroundColor;
                    // For example, with TapColor unset it is still Color.Default, so the fallback
                    // tint is applied.
                    BackgroundColor = TapColor != Color.Default ? TapColor : _defaultTapColor;

                    await this.ScaleTo(0.95, 50, Easing.Linear);
                    await Task.Delay(50);
                    await this.ScaleTo(1, 50, Easing.Linear);
                    BackgroundColor = _ogColor;
                    // The command runs only after the color is restored. If it throws, the catch
                    // below handles it.
                    Command?.Execute(CommandParameter);
                }
            }
            catch (System.Exception ex)
            {
                SystemLog.Instance.Error($"TapGestureGrid.TapCommand: {ex.Message}");
                Crashes.TrackError(ex);
            }
            finally
            {
                // Runs only for the tap that took the lock; the flag clears 500 ms after the
                // animation and command finish, so roughly 650 ms after an accepted tap.
                if (acquired)
                {
                    // The delay runs on a pool thread. Awaiting it means the tap task completes
                    // only after the flag is reset.
                    await Task.Run(async () =>
                    {
                        await Task.Delay(500);
                        _canExecute = true;
                    });
                }
            }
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

        public Color TapColor
        {
            get { return (Color)GetValue(TapColorProperty); }
            set { SetValue(TapColorProperty, value); }
        }
    }
}
