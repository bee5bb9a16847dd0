/*
 * Tests for the app's popup pages, carousel, tab buttons, multi-state and toggle buttons, and XAML
 * converters. Popup tests work on the one shared PopupNavigation stack: each clears it first,
 * pushes a page, presses its buttons with SendClicked, and waits for the result through a
 * TaskCompletionSource, bounded by Within's five-second limit. View tests run inside OnMain and
 * drive small INotifyPropertyChanged view models (Navigation, TabState), then check how the bound
 * controls react. Helpers walk the logical tree with All and find controls by text, type or
 * x:Name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xunit;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so these tests never push onto the
    /// shared popup stack at the same time.
    /// </summary>
    [Collection("App")]
    public class ControlsTests
    {
        /// <summary>
        /// Walks the logical tree depth first: the root comes first, then each child's whole
        /// subtree in child order. Several assertions compare sequences, so they depend on this
        /// order.
        /// </summary>
        static IEnumerable<Element> All(Element root)
        {
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren)
                foreach (var element in All(child))
                    yield return element;
        }

        /// <summary>
        /// Views are driven on the main thread, as the app drives them: bindings deliver changes
        /// there.
        /// </summary>
        static Task OnMain(Action test) => Device.InvokeOnMainThreadAsync(test);

        /// <summary>
        /// Single throws when no button, or more than one button, has this text, so a renamed or
        /// duplicated caption fails the test at once.
        /// </summary>
        static Button ButtonOf(Element root, string text) => All(root).OfType<Button>().Single(b => b.Text == text);

        /// <summary>
        /// Races the task against a 5000 ms delay. If the delay finishes first, Assert.Same fails,
        /// so a callback that never runs fails the test after five seconds instead of hanging it.
        /// Awaiting the task again returns its result or rethrows its exception.
        /// </summary>
        static async Task<T> Within<T>(Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            return await task;
        }

        /// <summary>
        /// Popups close on the main thread; this waits until the stack has the expected size.
        /// </summary>
        static async Task StackCount(int count)
        {
            // Polls at most 100 times, 20 ms apart (about two seconds). The final assertion then
            // reports the real count if the stack never reached the expected size.
            for (var i = 0; i < 100 && PopupNavigation.Instance.PopupStack.Count != count; i++)
                await Task.Delay(20);
            Assert.Equal(count, PopupNavigation.Instance.PopupStack.Count);
        }

        [Fact]
        public async Task AlertShowsTitleAndMessageAndRunsTheActionOfTheButtonPicked()
        {
            // The popup stack is shared by all tests, so pages left by an earlier test are removed
            // first.
            await PopupNavigation.Instance.PopAllAsync();
            // Records which button's action ran. TrySetResult ignores any later call instead of
            // throwing.
            var picked = new TaskCompletionSource<string>();
            // As called here: title, message, then a caption and an action for each of the two
            // buttons.
            var alert = new ModalAlertPage(AppResources.Exit, AppResources.ExitTheApplication, AppResources.Yes,
                () => picked.TrySetResult("yes"), AppResources.No, () => picked.TrySetResult("no"));

            await PopupNavigation.Instance.PushAsync(alert, true);

            // The page just pushed is the last entry of the stack.
            Assert.Same(alert, PopupNavigation.Instance.PopupStack.Last());
            // Only visible labels are counted. In tree order the title comes before the message.
            Assert.Equal(new[] { AppResources.Exit, AppResources.ExitTheApplication },
                All(alert).OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text));
            // The tree holds the second button (No) before the first (Yes).
            Assert.Equal(new[] { AppResources.No, AppResources.Yes }, All(alert).OfType<Button>().Select(b => b.Text));

            // SendClicked raises Clicked as a tap would.
            ButtonOf(alert, AppResources.No).SendClicked();

            Assert.Equal("no", await Within(picked.Task));
            // By the time the action's result is seen, the alert has already left the stack.
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public async Task AlertClosesBeforeItsActionSoTheLoginSpinnerStaysUpAlone()
        {
            // As the profile page offers login: the action opens the busy spinner.
            await PopupNavigation.Instance.PopAllAsync();
            // Completes only after the action's spinner push has finished, so the checks below see
            // the stack after that push.
            var spinnerShown = new TaskCompletionSource<bool>();
            var runs = 0;
            // This action is async and opens the busy spinner. The Cancel button gets a null
            // action.
            var alert = new ModalAlertPage(AppResources.EngineDetails, AppResources.EngineLogInToAccessDetailedEnfo, AppResources.LogInButton, async () =>
            {
                runs++;
                await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator(), true);
                spinnerShown.TrySetResult(true);
            }, AppResources.Cancel, null);
            await PopupNavigation.Instance.PushAsync(alert, true);

            var login = ButtonOf(alert, AppResources.LogInButton);
            // A double tap. The count below stays at 1, so the second click does not run the
            // action again.
            login.SendClicked();
            login.SendClicked();
            await Within(spinnerShown.Task);

            Assert.Equal(1, runs);
            // Only the spinner is left. If the alert had closed after its action, it would have
            // pushed the spinner first and then popped it.
            Assert.IsType<ModalActivityIndicator>(Assert.Single(PopupNavigation.Instance.PopupStack));

            // Back does not take the spinner away; whoever opened it closes it.
            Rg.Plugins.Popup.Popup.SendBackPressed(null);
            // Gives any close set off by back time to happen before the check.
            await Task.Delay(100);
            Assert.IsType<ModalActivityIndicator>(Assert.Single(PopupNavigation.Instance.PopupStack));
            // Closes the spinner so later tests start from an empty stack.
            await PopupNavigation.Instance.PopAllAsync();
        }

        [Fact]
        public async Task EntryGivesBackTheTextAndRefusesBlankTextWhenItHasAMessage()
        {
            // As the checklist page asks for a new list's name.
            await PopupNavigation.Instance.PopAllAsync();
            var saved = new TaskCompletionSource<string>();
            // As called here: title, placeholder, save callback, starting text, and the message
            // shown when the text is blank.
            var popup = new ModalEntryPage(AppResources.AddNewChecklist, AppResources.NewChecklistName,
                name => saved.TrySetResult(name), "", AppResources.PleaseEnterNameForNewChecklist);
            await PopupNavigation.Instance.PushAsync(popup, true);
            var entry = All(popup).OfType<Entry>().Single();
            Assert.Equal(AppResources.NewChecklistName, entry.Placeholder);

            // Text made only of spaces counts as blank.
            entry.Text = "   ";
            ButtonOf(popup, AppResources.Save).SendClicked();

            // The blank text shows the message and keeps the popup open, and the save callback
            // does not run.
            Assert.Contains(All(popup).OfType<Label>(), l => l.IsVisible && l.Text == AppResources.PleaseEnterNameForNewChecklist);
            Assert.Same(popup, Assert.Single(PopupNavigation.Instance.PopupStack));
            Assert.False(saved.Task.IsCompleted);

            entry.Text = "Winter layup";
            ButtonOf(popup, AppResources.Save).SendClicked();

            Assert.Equal("Winter layup", await Within(saved.Task));
            // The popup closes on the main thread after the callback, so the test waits for the
            // stack to empty.
            await StackCount(0);
        }

        [Fact]
        public async Task EntryWithoutAMessageSavesBlankTextAndCancelGivesNothing()
        {
            // As the run's notes are edited: starts from the old note, clearing it is allowed.
            await PopupNavigation.Instance.PopAllAsync();
            var notes = new List<string>();
            // No message argument is given here, and notes.Add is the save callback for this page
            // only.
            var cancelled = new ModalEntryPage(AppResources.EditNotes, "", notes.Add, "Calm water");
            await PopupNavigation.Instance.PushAsync(cancelled, true);
            // The entry starts with the text that was passed in.
            Assert.Equal("Calm water", All(cancelled).OfType<Entry>().Single().Text);
            // Cancel closes the page without calling the save callback, as the empty notes list
            // below shows.
            ButtonOf(cancelled, AppResources.Cancel).SendClicked();
            await StackCount(0);

            var saved = new TaskCompletionSource<string>();
            var popup = new ModalEntryPage(AppResources.EditNotes, "", note => saved.TrySetResult(note), "Calm water");
            await PopupNavigation.Instance.PushAsync(popup, true);
            // Without a message, empty text is accepted and passed to the callback as "".
            All(popup).OfType<Entry>().Single().Text = "";
            ButtonOf(popup, AppResources.Save).SendClicked();

            Assert.Equal("", await Within(saved.Task));
            Assert.Empty(notes);
        }

        /// <summary>
        /// A minimal page: each one owns its own ContentView, so carousel items can be matched to
        /// pages by identity.
        /// </summary>
        class CarouselPage : ICarouselViewModel
        {
            public ContentView View { get; } = new ContentView();
            public bool IsScrollLocked { get; set; }
            public void CleanUp() { }
        }

        /// <summary>
        /// The main navigation's part: the pages, the current one, and moving by index.
        /// </summary>
        class Navigation : INotifyPropertyChanged
        {
            ICarouselViewModel _currentPage;

            public event PropertyChangedEventHandler PropertyChanged;

            public ObservableCollection<ICarouselViewModel> Pages { get; } = new ObservableCollection<ICarouselViewModel>
            {
                new CarouselPage(), new CarouselPage(), new CarouselPage(), new CarouselPage()
            };

            /// <summary>
            /// The setter raises PropertyChanged on every set. The carousel's two-way binding both
            /// listens to this property and writes to it.
            /// </summary>
            public ICarouselViewModel CurrentPage
            {
                get => _currentPage;
                set { _currentPage = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentPage))); }
            }

            /// <summary>
            /// Stands in for a nav bar tap. An index outside 0 to 3 throws.
            /// </summary>
            public void SetCurrentPage(int index) => CurrentPage = Pages[index];
        }

        /// <summary>
        /// The ItemsSource is bound to Pages, and SelectedItem is bound two-way to CurrentPage, so
        /// a swipe writes back into the view model. Each ScrollToRequested offset is recorded. The
        /// layout is 400 wide, so page i scrolls to i × 400.
        /// </summary>
        static CarouselLayout Carousel(Navigation nav, List<double> scrolledTo)
        {
            var carousel = new CarouselLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(DynamicTemplateLayout))
            };
            carousel.SetBinding(CarouselLayout.ItemsSourceProperty, "Pages");
            carousel.SetBinding(CarouselLayout.SelectedItemProperty, "CurrentPage", BindingMode.TwoWay);
            carousel.BindingContext = nav;
            carousel.ScrollToRequested += (sender, e) => scrolledTo.Add(e.ScrollX);
            carousel.Layout(new Rectangle(0, 0, 400, 700));
            return carousel;
        }

        [Fact]
        public Task CarouselMovesBetweenPagesAndTellsWhichIsCurrent() => OnMain(() =>
        {
            var nav = new Navigation();
            nav.SetCurrentPage(0);
            var scrolledTo = new List<double>();
            var carousel = Carousel(nav, scrolledTo);
            var dots = new PagerIndicatorDots { DotSize = 10, DotColor = Color.Maroon, BindingContext = nav };
            dots.SetBinding(PagerIndicatorDots.ItemsSourceProperty, "Pages");
            dots.SetBinding(PagerIndicatorDots.SelectedItemProperty, "CurrentPage");

            // Each templated item shows its page's own View, in page order.
            Assert.Equal(nav.Pages.Select(p => p.View), All(carousel).OfType<DynamicTemplateLayout>().Select(d => d.Content));
            Assert.Equal(0, carousel.SelectedIndex);

            // A nav bar tap: the carousel jumps to the page.
            nav.SetCurrentPage(2);
            Assert.Equal(2, carousel.SelectedIndex);
            // Page 2 × 400 = 800.
            Assert.Equal(800, scrolledTo.Last());
            // The current page's dot is fully opaque, and the others are at 0.3.
            Assert.Equal(new[] { 0.3, 0.3, 1, 0.3 }, dots.Children.Select(d => d.Opacity));

            // A swipe that settles near the second page makes it current and snaps to it.
            ((IScrollViewController)carousel).SetScrolledPosition(390, 0);
            Assert.Same(nav.Pages[1], nav.CurrentPage);
            Assert.Equal(1, carousel.SelectedIndex);
            Assert.Equal(400, scrolledTo.Last());
        });

        [Fact]
        public Task CarouselKeepsALockedPageUnderASwipeButNotUnderTheNavBar() => OnMain(() =>
        {
            var nav = new Navigation();
            // Page 1 refuses swipes away from it.
            nav.Pages[1].IsScrollLocked = true;
            nav.SetCurrentPage(1);
            var scrolledTo = new List<double>();
            var carousel = Carousel(nav, scrolledTo);

            ((IScrollViewController)carousel).SetScrolledPosition(800, 0);
            Assert.Same(nav.Pages[1], nav.CurrentPage);
            Assert.Equal(400, scrolledTo.Last());

            // A change made through the view model still moves off the locked page: 3 × 400 =
            // 1200.
            nav.SetCurrentPage(3);
            Assert.Equal(3, carousel.SelectedIndex);
            Assert.Equal(1200, scrolledTo.Last());
        });

        /// <summary>
        /// Casts the first gesture recognizer to a tap recognizer, which throws if the first is of
        /// another kind, and fires it as a user tap would.
        /// </summary>
        static void Tap(View view) => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view);

        [Fact]
        public Task TabButtonsShowTheTappedTabAsCurrent() => OnMain(() =>
        {
            // As the performance pages pick a series: the tapped tab becomes the current one.
            var tabs = new StackLayout { Orientation = StackOrientation.Horizontal };
            foreach (var series in new[] { "GPH", "MPH" })
            {
                var tab = new TabButton { Text = series, ClassId = series };
                // The handler marks only the sender as current. The cast in the loop throws if the
                // stack holds anything other than TabButtons.
                tab.Clicked += (sender, e) =>
                {
                    foreach (TabButton other in tabs.Children)
                        other.IsCurrentTab = other == sender;
                };
                tabs.Children.Add(tab);
            }
            var gph = (TabButton)tabs.Children[0];
            var mph = (TabButton)tabs.Children[1];

            // The tap raises Clicked, which runs the handler above.
            Tap(mph);

            Assert.True(mph.IsCurrentTab);
            Assert.False(gph.IsCurrentTab);
            // The underline box is visible only on the current tab.
            Assert.True(mph.FindByName<BoxView>("tabBoxView").IsVisible);
            Assert.False(gph.FindByName<BoxView>("tabBoxView").IsVisible);
            // The white caption shows on the tabs that are not current only.
            Assert.Equal(new[] { true, false }, new[] { gph, mph }.Select(t => All(t).OfType<ExtendedLabel>().Last().IsVisible));
            Assert.Equal("MPH", mph.FindByName<ExtendedLabel>("tabLabel").Text);

            Tap(gph);

            Assert.True(gph.FindByName<BoxView>("tabBoxView").IsVisible);
            Assert.False(mph.FindByName<BoxView>("tabBoxView").IsVisible);
        });

        [Fact]
        public Task MultiStateButtonStepsThroughItsStatesAsTappedAndShowsEachStatesImage() => OnMain(() =>
        {
            var parameters = new List<object>();
            // Each tap runs the Command with the CommandParameter, so parameters records one "item
            // 1" per tap.
            var button = new MultiStateButton
            {
                EmptyImage = "empty.png",
                GoodImage = "good.png",
                WarningImage = "warning.png",
                ErrorImage = "error.png",
                Command = new Command(parameters.Add),
                CommandParameter = "item 1"
            };
            // The button's content is an Image whose source follows the state.
            var image = (Image)button.Content;
            Assert.Equal("empty.png", ((FileImageSource)image.Source).File);

            var seen = new List<string>();
            // Four taps cycle good, warning, error and back to empty. The state's enum name is
            // recorded together with the image shown.
            for (var i = 0; i < 4; i++)
            {
                Tap(button);
                seen.Add($"{button.ChangeState}:{((FileImageSource)image.Source).File}");
            }

            Assert.Equal(new[] { "good:good.png", "warning:warning.png", "error:error.png", "empty:empty.png" }, seen);
            Assert.Equal(Enumerable.Repeat<object>("item 1", 4), parameters);

            // While disabled, a tap changes neither the state nor the command count.
            button.IsEnabled = false;
            Tap(button);
            Assert.Equal(ButtonState.empty, button.ChangeState);
            Assert.Equal(4, parameters.Count);
        });

        [Fact]
        public Task ToggleButtonFlipsAndRunsItsCommandWithItsParameter() => OnMain(() =>
        {
            // As the map's point-of-interest buttons.
            var tapped = new List<string>();
            // It starts unchecked. Command<string> records each parameter it is given.
            var button = new ToggleButton
            {
                CheckedImage = "restaurantHighlighted.png",
                UnCheckedImage = "restaurant.png",
                Command = new Command<string>(tapped.Add),
                CommandParameter = "Restaurant",
                Checked = false
            };

            // The tap checks the button and switches it to CheckedImage.
            Tap(button);
            Assert.True(button.Checked);
            Assert.Equal("restaurantHighlighted.png", ((FileImageSource)((Image)button.Content).Source).File);

            // Running ToggleCommand directly flips the button back and also runs Command, so there
            // are two recorded parameters.
            button.ToggleCommand.Execute(null);
            Assert.False(button.Checked);
            Assert.Equal("restaurant.png", ((FileImageSource)((Image)button.Content).Source).File);
            Assert.Equal(new[] { "Restaurant", "Restaurant" }, tapped);

            // While disabled, a tap neither flips the button nor runs the command.
            button.IsEnabled = false;
            Tap(button);
            Assert.False(button.Checked);
            Assert.Equal(2, tapped.Count);
        });

        /// <summary>
        /// Raises PropertyChanged with the calling property's name (through CallerMemberName), so
        /// bindings on either property update.
        /// </summary>
        class TabState : INotifyPropertyChanged
        {
            bool _isActiveTab;
            string _warrantyState;

            public event PropertyChangedEventHandler PropertyChanged;

            public bool IsActiveTab
            {
                get => _isActiveTab;
                set { _isActiveTab = value; Changed(); }
            }

            public string WarrantyState
            {
                get => _warrantyState;
                set { _warrantyState = value; Changed(); }
            }

            void Changed([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        [Fact]
        public Task ConvertersTurnValuesAsTheProfileTemplatesBindThem() => OnMain(() =>
        {
            // The XAML is loaded at run time and uses the controls assembly's converters. The
            // inverse converter negates the bool, the color converter maps true and false to its
            // two colors, and the state converter is given the state name as its parameter.
            var view = new ContentView().LoadFromXaml(@"
    <ContentView xmlns=""http://xamarin.com/schemas/2014/forms""
             xmlns:x=""http://schemas.microsoft.com/winfx/2009/xaml""
             xmlns:converters=""clr-namespace:VesselViewMobile.UI.Controls.Converters;assembly=VesselViewMobile.UI.Controls"">
        <ContentView.Resources>
        <converters:InverseBooleanConverter x:Key=""InverseBooleanConverter"" />
        <converters:BoolColorConverter x:Key=""TextBoolColorConverter"" TrueColor=""#EB1C24"" FalseColor=""White"" />
        <converters:StateToVisibilityConverter x:Key=""StateToVisibilityConverter"" />
        </ContentView.Resources>
        <StackLayout>
        <Image x:Name=""inactiveIcon"" IsVisible=""{Binding IsActiveTab, Converter={StaticResource InverseBooleanConverter}}"" />
        <Label x:Name=""caption"" TextColor=""{Binding IsActiveTab, Converter={StaticResource TextBoolColorConverter}}"" />
        <Image x:Name=""expiresIcon"" IsVisible=""{Binding WarrantyState, Converter={StaticResource StateToVisibilityConverter}, ConverterParameter=Expires}"" />
        <Image x:Name=""activeIcon"" IsVisible=""{Binding WarrantyState, Converter={StaticResource StateToVisibilityConverter}, ConverterParameter=Active}"" />
        </StackLayout>
    </ContentView>");
            // An inactive tab whose warranty expires.
            var state = new TabState { IsActiveTab = false, WarrantyState = AppResources.Expires };
            view.BindingContext = state;

            Assert.True(view.FindByName<Image>("inactiveIcon").IsVisible);
            Assert.Equal(Color.White, view.FindByName<Label>("caption").TextColor);
            // Only the icon whose parameter names the current state is visible.
            Assert.True(view.FindByName<Image>("expiresIcon").IsVisible);
            Assert.False(view.FindByName<Image>("activeIcon").IsVisible);

            // Each set raises PropertyChanged, and the bindings re-run their converters at once.
            state.IsActiveTab = true;
            state.WarrantyState = AppResources.Active;

            Assert.False(view.FindByName<Image>("inactiveIcon").IsVisible);
            Assert.Equal(Color.FromHex("#EB1C24"), view.FindByName<Label>("caption").TextColor);
            Assert.False(view.FindByName<Image>("expiresIcon").IsVisible);
            Assert.True(view.FindByName<Image>("activeIcon").IsVisible);

            // No warranty at all (an engine without one): neither icon.
            state.WarrantyState = null;
            Assert.False(view.FindByName<Image>("expiresIcon").IsVisible);
            Assert.False(view.FindByName<Image>("activeIcon").IsVisible);
        });
    }
}
