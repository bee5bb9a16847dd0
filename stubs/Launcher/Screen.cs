// Stands in for the phone's screen and touch: the shown pages as text, and the touches and typing the launcher's commands make.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using TK.CustomMap;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Launcher
{
    /// <summary>
    /// Writes what is visible, top layer last: the page (or the top modal page), the popups, then an
    /// open alert. Only the top layer takes touches, as on the phone. Runs on the main thread.
    /// </summary>
    public sealed class Screen
    {
        const int MaxRows = 100;

        readonly List<string> _lines = new List<string>();
        readonly List<(string Text, Action Tap)> _taps = new List<(string, Action)>();
        readonly List<(string Name, Action<string> Set)> _inputs = new List<(string, Action<string>)>();
        readonly List<object> _dialogs = new List<object>();
        readonly List<ScrollView> _swipes = new List<ScrollView>();
        readonly ConditionalWeakTable<ScrollView, object> _scrollers = new ConditionalWeakTable<ScrollView, object>();
        readonly HashSet<int> _unnamed = new HashSet<int>();
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _rowViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        List<Page> _shown = new List<Page>(), _wasShown = new List<Page>(), _beneath = new List<Page>(), _attachedBeneath = new List<Page>();
        int _tapsFrom, _inputsFrom, _swipesFrom, _entryCount, _inRow;

        /// <summary>
        /// Alerts and action sheets are drawn by the platform, which here is this screen.
        /// </summary>
        public Screen()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Open(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Open(args));
        }

        void Open(object dialog)
        {
            lock (_dialogs) _dialogs.Add(dialog);
        }

        void Close(object dialog)
        {
            lock (_dialogs) _dialogs.Remove(dialog);
        }

        object TopDialog
        {
            get { lock (_dialogs) return _dialogs.LastOrDefault(); }
        }

        public string Render()
        {
            _lines.Clear();
            _taps.Clear();
            _inputs.Clear();
            _swipes.Clear();
            _unnamed.Clear();
            _entryCount = 0;
            _shown = new List<Page>();
            var main = Application.Current?.MainPage;
            if (main == null)
            {
                Line("(nothing shown)");
                return Text();
            }
            var modals = main.Navigation.ModalStack;
            var page = modals.Count > 0 ? modals[modals.Count - 1] : main;
            Layer(null);
            Place(page);
            ShowPage(page);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                Layer("-- popup --");
                Place(popup);
                ShowPage(popup);
            }
            var dialog = TopDialog;
            if (dialog != null)
            {
                Layer("-- dialog --");
                ShowDialog(dialog);
            }
            ShowToasts();
            Attach(modals.Count > 0 ? new[] { main }.Concat(modals.Take(modals.Count - 1)).SelectMany(Beneath).ToList() : new List<Page>());
            return Text();
        }

        /// <summary>
        /// Toasts show over everything for their time and take no touches from what is beneath;
        /// tapping one answers the app.
        /// </summary>
        void ShowToasts()
        {
            foreach (var toast in Plugin.Toasts.ToastNotificatorImplementation.Showing)
            {
                Line("-- toast --");
                Touch(toast, toast.Replace("\r", string.Empty).Replace("\n", " / "), () => Plugin.Toasts.ToastNotificatorImplementation.Tap(toast));
            }
        }

        /// <summary>
        /// What the renderers do for a page shown full screen: every element gets its platform view
        /// (IsPlatformEnabled, so Xamarin.Forms lays it out), the page is laid out on the screen,
        /// and scroll requests are carried out.
        /// </summary>
        void Place(Page page)
        {
            var screen = Device.Info.ScaledScreenSize;
            Enable(page, screen);
            page.Layout(new Rectangle(Point.Zero, screen));
        }

        void Enable(Element element, Size screen)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            if (element is FlyoutPage flyout)
            {
                ((IFlyoutPageController)flyout).DetailBounds = new Rectangle(Point.Zero, screen);
                ((IFlyoutPageController)flyout).FlyoutBounds = new Rectangle(0, 0, screen.Width * 0.8, screen.Height);
            }
            if (element is ScrollView scroll && !_scrollers.TryGetValue(scroll, out _))
            {
                _scrollers.Add(scroll, null);
                scroll.ScrollToRequested += (sender, e) => Device.BeginInvokeOnMainThread(() =>
                {
                    var to = e.Mode == ScrollToMode.Element ? scroll.GetScrollPositionForElement((VisualElement)e.Element, e.Position) : new Point(e.ScrollX, e.ScrollY);
                    scroll.SetScrolledPosition(to.X, to.Y);
                    scroll.SendScrollFinished();
                });
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Enable(child, screen);
        }

        /// <summary>
        /// Whether a laid-out view is on screen: within what its scrollers show across (the other
        /// pages of a carousel are not), not below or above its page (what a vertical scroller holds
        /// counts: one scrolls to it), and not slid off the page sideways by a translation. Being
        /// wider than the page otherwise is put down to text measured roughly here.
        /// </summary>
        static bool OnScreen(VisualElement view)
        {
            var placed = new Rectangle(0, 0, view.Width, view.Height);
            var moved = placed;
            var scrollsDown = false;
            Element element = view;
            for (; element is View part; element = element.Parent)
            {
                if (part.Width < 0)
                    return true;
                placed = placed.Offset(part.X, part.Y);
                moved = moved.Offset(part.X + part.TranslationX, part.Y + part.TranslationY);
                if (part.Parent is ScrollView scroll)
                {
                    placed = placed.Offset(-scroll.ScrollX, -scroll.ScrollY);
                    moved = moved.Offset(-scroll.ScrollX, -scroll.ScrollY);
                    if (scroll.Orientation != ScrollOrientation.Vertical && scroll.Width > 0 && (moved.Right <= 1 || moved.X >= scroll.Width - 1))
                        return false;
                    scrollsDown |= scroll.Orientation != ScrollOrientation.Horizontal;
                }
            }
            if (!(element is Page page) || page.Width <= 0)
                return true;
            var across = new Func<Rectangle, bool>(r => r.Right > 1 && r.X < page.Width - 1);
            return (scrollsDown || (moved.Bottom > 1 && moved.Y < page.Height - 1)) && (across(moved) || !across(placed));
        }

        /// <summary>
        /// As Android's page renderers do when they join or leave the window: pages no longer shown
        /// disappear, newly shown ones appear (outer first). Popups do this themselves. A modal
        /// detaches the pages it covers, but the window keeps their navigation, so a page pushed
        /// there while the modal is up (beneath) joins the window and appears.
        /// </summary>
        void Attach(List<Page> beneath)
        {
            var pushed = beneath.Except(_beneath).Except(_wasShown);
            _attachedBeneath = beneath.Intersect(_attachedBeneath.Concat(pushed)).ToList();
            _beneath = beneath;
            var attached = _shown.Concat(_attachedBeneath).ToList();
            foreach (var page in _wasShown.Except(attached).Reverse().ToList())
                page.SendDisappearing();
            foreach (var page in attached.Except(_wasShown).ToList())
                page.SendAppearing();
            _wasShown = attached;
        }

        /// <summary>
        /// A page and the pages it shows inside it, outer first.
        /// </summary>
        static IEnumerable<Page> Beneath(Page page)
        {
            var inner = (page as IPageContainer<Page>)?.CurrentPage ?? (page as FlyoutPage)?.Detail;
            return inner == null ? new[] { page } : new[] { page }.Concat(Beneath(inner));
        }

        string Text() => string.Join(Environment.NewLine, _lines);

        /// <summary>
        /// A layer drawn over the ones before takes the touches from them.
        /// </summary>
        void Layer(string heading)
        {
            if (heading != null)
                Line(heading);
            _tapsFrom = _taps.Count;
            _inputsFrom = _inputs.Count;
            _swipesFrom = _swipes.Count;
        }

        /// <summary>
        /// Touches the top layer's element whose text is TEXT, else the first whose text holds it.
        /// </summary>
        public string Tap(string text)
        {
            var taps = _taps.Skip(_tapsFrom).Where(t => t.Tap != null).ToList();
            var found = taps.FirstOrDefault(t => string.Equals(t.Text, text, StringComparison.OrdinalIgnoreCase));
            if (found.Tap == null)
                found = taps.FirstOrDefault(t => t.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            if (found.Tap == null)
                return $"nothing to tap shows \"{text}\"";
            found.Tap();
            return null;
        }

        /// <summary>
        /// Types into the top layer's field NAME; the name may hold spaces (a placeholder), so the
        /// longest field name that starts the rest of the command wins.
        /// </summary>
        public string Enter(string nameAndText)
        {
            var input = _inputs.Skip(_inputsFrom)
                .Where(i => nameAndText.StartsWith(i.Name + " ", StringComparison.OrdinalIgnoreCase) || string.Equals(nameAndText, i.Name, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(i => i.Name.Length)
                .FirstOrDefault();
            if (input.Set == null)
                return $"no field named at the start of \"{nameAndText}\"";
            input.Set(nameAndText.Length > input.Name.Length ? nameAndText.Substring(input.Name.Length + 1) : string.Empty);
            return null;
        }

        /// <summary>
        /// A finger across the top layer's innermost sideways scroller on screen (a carousel): left
        /// moves it on by its width, right back, within what it holds.
        /// </summary>
        public string Swipe(string direction)
        {
            var scroll = _swipes.Skip(_swipesFrom).LastOrDefault();
            var step = direction == "left" ? 1 : direction == "right" ? -1 : 0;
            if (scroll == null || step == 0)
                return scroll == null ? "nothing on screen scrolls sideways" : "swipe left or swipe right";
            var x = Math.Max(0, Math.Min(scroll.ContentSize.Width - scroll.Width, scroll.ScrollX + step * scroll.Width));
            scroll.SetScrolledPosition(x, scroll.ScrollY);
            scroll.SendScrollFinished();
            return null;
        }

        /// <summary>
        /// Back closes an open dialog as Android does (the cancel answer); otherwise it is not the
        /// screen's and false is returned.
        /// </summary>
        public bool Back()
        {
            switch (TopDialog)
            {
                case AlertArguments alert: Answer(alert, () => alert.SetResult(false)); return true;
                case ActionSheetArguments sheet: Answer(sheet, () => sheet.SetResult(sheet.Cancel)); return true;
                default: return false;
            }
        }

        void Answer(object dialog, Action setResult)
        {
            Close(dialog);
            setResult();
        }

        void ShowDialog(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    Line(alert.Title);
                    Line(alert.Message);
                    if (alert.Accept != null)
                        Touch($"[ {alert.Accept} ]", alert.Accept, () => Answer(alert, () => alert.SetResult(true)));
                    Touch($"[ {alert.Cancel} ]", alert.Cancel, () => Answer(alert, () => alert.SetResult(false)));
                    break;
                case ActionSheetArguments sheet:
                    Line(sheet.Title);
                    foreach (var button in new[] { sheet.Destruction }.Concat(sheet.Buttons ?? Enumerable.Empty<string>()).Append(sheet.Cancel).Where(b => b != null))
                        Touch($"[ {button} ]", button, () => Answer(sheet, () => sheet.SetResult(button)));
                    break;
            }
        }

        void ShowPage(Page page)
        {
            if (page == null)
                return;
            if (!(page is Rg.Plugins.Popup.Pages.PopupPage))
                _shown.Add(page);
            switch (page)
            {
                case NavigationPage navigation:
                    var top = navigation.CurrentPage;
                    if (top != null && NavigationPage.GetHasNavigationBar(top))
                    {
                        var back = navigation.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(top);
                        if (back || !string.IsNullOrEmpty(top.Title))
                            Line($"== {(back ? "< " : string.Empty)}{top.Title} ==");
                        if (NavigationPage.GetTitleView(top) is View titleView)
                            ShowView(titleView, null);
                    }
                    ShowPage(top);
                    return;
                case FlyoutPage flyout:
                    // Android keeps the drawer attached while it is closed, so its page appears too.
                    if (flyout.IsPresented)
                    {
                        ShowPage(flyout.Flyout);
                        Line("--");
                    }
                    else if (flyout.Flyout != null)
                        _shown.Add(flyout.Flyout);
                    ShowPage(flyout.Detail);
                    return;
                case TabbedPage tabbed:
                    foreach (var tab in tabbed.Children)
                        Touch(tab == tabbed.CurrentPage ? $"<{tab.Title}>" : $" {tab.Title} ", tab.Title, () => tabbed.CurrentPage = tab);
                    ShowPage(tabbed.CurrentPage);
                    return;
                case CarouselPage carousel:
                    Line($"(page {carousel.Children.IndexOf(carousel.CurrentPage) + 1} of {carousel.Children.Count})");
                    ShowPage(carousel.CurrentPage);
                    return;
            }
            if (!(page.Parent is NavigationPage) && !string.IsNullOrEmpty(page.Title) && !(page.Parent is TabbedPage))
                Line($"== {page.Title} ==");
            foreach (var item in page.ToolbarItems)
                Touch($"[ {item.Text} ]", item.Text, item.IsEnabled ? () => ((IMenuItemController)item).Activate() : (Action)null);
            if (page.IsBusy)
                Line("(busy)");
            if (page is ContentPage content)
                ShowView(content.Content, null);
            else
                ShowChildren(page, null);
        }

        void ShowChildren(Element element, Action tap)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<View>().ToList())
                ShowView(child, tap);
        }

        /// <summary>
        /// tap is the touch that reaches this view when nothing inside it takes the touch itself.
        /// </summary>
        void ShowView(View view, Action tap)
        {
            if (view == null || !view.IsVisible || view.Opacity <= 0 || !OnScreen(view))
                return;
            var recognizers = view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(r => r.NumberOfTapsRequired == 1).ToList();
            var own = recognizers.Count > 0 && view.IsEnabled ? () => recognizers.ForEach(r => r.SendTapped(view)) : (Action)null;
            var shownBefore = _taps.Count + _lines.Count;
            if (own != null)
                tap = own;
            if (view is ScrollView scroller && scroller.Orientation == ScrollOrientation.Horizontal)
                _swipes.Add(scroller);
            switch (view)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrWhiteSpace(text))
                        Touch((label.TextTransform == TextTransform.Uppercase ? text.ToUpperInvariant() : text) + (tap != null && _inRow == 0 ? " >" : string.Empty), text, tap);
                    foreach (var span in label.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                        foreach (var spanTap in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                            _taps.Add((span.Text ?? string.Empty, () => spanTap.SendTapped(label)));
                    break;
                case Button button:
                    var buttonText = string.IsNullOrEmpty(button.Text) ? NameOf(button) : button.Text;
                    Touch($"[ {buttonText} ]" + (button.IsEnabled ? string.Empty : " (off)"), buttonText, button.IsEnabled ? button.SendClicked : (Action)null);
                    break;
                case ImageButton imageButton:
                    var imageName = Unnamed(imageButton, ImageName(imageButton.Source) ?? "image");
                    Touch($"[ {imageName} ]", imageName, imageButton.IsEnabled ? imageButton.SendClicked : (Action)null);
                    break;
                case InputView input when input is Entry || input is Editor || input is SearchBar:
                    var placeholder = string.IsNullOrEmpty(input.Placeholder) ? null : input.Placeholder;
                    var name = NameOf(input) ?? placeholder ?? (input is SearchBar ? "search" : LabelBeside(input)) ?? $"entry{++_entryCount}";
                    var shown = (input as Entry)?.IsPassword == true ? new string('*', (input.Text ?? string.Empty).Length) : input.Text;
                    Line($"{name}: [{shown}]" + (string.IsNullOrEmpty(input.Text) && !string.IsNullOrEmpty(placeholder) && placeholder != name ? $" ({placeholder})" : string.Empty) + (input.IsReadOnly || !input.IsEnabled ? " (read only)" : string.Empty));
                    // A search bar searches as the keyboard's search key does once the text is in.
                    if (!input.IsReadOnly && input.IsEnabled)
                        _inputs.Add((name, value => { input.Text = value; (input as ISearchBarController)?.OnSearchButtonPressed(); }));
                    break;
                case Switch toggle:
                    var switchName = Unnamed(toggle, "switch");
                    Touch($"{switchName}: ({(toggle.IsToggled ? "on" : "off")})", switchName, toggle.IsEnabled ? () => toggle.IsToggled = !toggle.IsToggled : (Action)null);
                    break;
                case CheckBox check:
                    // Two boxes on one row are told apart by what each is bound to.
                    var pair = ((IElementController)check.Parent).LogicalChildren.OfType<CheckBox>().Count() > 1;
                    var checkName = Unnamed(check, (pair ? BoundPath(check, CheckBox.IsCheckedProperty) : null) ?? "check");
                    // An input-transparent box lets the touch through to what holds it (its row).
                    Touch($"{checkName}: ({(check.IsChecked ? "x" : " ")})", checkName, check.InputTransparent ? tap : check.IsEnabled ? () => check.IsChecked = !check.IsChecked : (Action)null);
                    break;
                case Picker picker:
                    var choices = picker.Items.ToList();
                    var pickerName = NameOf(picker) ?? picker.Title ?? "picker";
                    Line($"{pickerName}: <{(picker.SelectedIndex >= 0 && picker.SelectedIndex < choices.Count ? choices[picker.SelectedIndex] : picker.Title)}> of {string.Join(" | ", choices)}");
                    if (picker.IsEnabled)
                        _inputs.Add((pickerName, value => picker.SelectedIndex = choices.FindIndex(c => string.Equals(c, value, StringComparison.OrdinalIgnoreCase))));
                    break;
                case DatePicker date:
                    Line($"{NameOf(date) ?? "date"}: <{date.Date.ToString(date.Format)}>");
                    if (date.IsEnabled)
                        _inputs.Add((NameOf(date) ?? "date", value => date.Date = DateTime.Parse(value)));
                    break;
                case TimePicker time:
                    Line($"{NameOf(time) ?? "time"}: <{DateTime.Today.Add(time.Time).ToString(time.Format)}>");
                    break;
                case Slider slider:
                    Line($"{NameOf(slider) ?? "slider"}: {slider.Value} ({slider.Minimum}..{slider.Maximum})");
                    if (slider.IsEnabled)
                        _inputs.Add((NameOf(slider) ?? "slider", value => slider.Value = double.Parse(value, CultureInfo.InvariantCulture)));
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        Line("(working)");
                    break;
                case TKCustomMap map:
                    ShowMap(map);
                    break;
                case WebView web:
                    Line($"[web: {(web.Source as UrlWebViewSource)?.Url ?? "page"}]");
                    break;
                case ListView list:
                    ShowList(list, tap);
                    break;
                case ItemsView items:
                    ShowItems(items, tap);
                    break;
                default:
                    ShowChildren(view, tap);
                    break;
            }
            // Something touchable that shows no text (an icon) is shown by its name.
            if (own != null && _taps.Count + _lines.Count == shownBefore)
            {
                var iconName = Unnamed(view, IconName(view) ?? view.GetType().Name);
                Touch($"[{iconName}]", iconName, own);
            }
        }

        /// <summary>
        /// The map's renderer draws its centre and pins; a touch on a pin selects it and reports
        /// it, as a pin tap does.
        /// </summary>
        void ShowMap(TKCustomMap map)
        {
            var centre = map.MapRegion?.Center ?? default(Position);
            Line($"(map centred on {centre.Latitude:0.0000}, {centre.Longitude:0.0000})");
            var pins = (map.GetValue(TKCustomMap.PinsProperty) as IEnumerable<TKCustomMapPin>)?.ToList() ?? new List<TKCustomMapPin>();
            foreach (var pin in pins.Take(MaxRows))
                Touch($"(pin) {pin.Title}", pin.Title, () =>
                {
                    map.SetValue(TKCustomMap.SelectedPinProperty, pin);
                    var command = (ICommand)map.GetValue(TKCustomMap.PinSelectedCommandProperty);
                    if (command?.CanExecute(pin) == true)
                        command.Execute(pin);
                });
            if (pins.Count > MaxRows)
                Line($"(and {pins.Count - MaxRows} more pins)");
        }

        void ShowList(ListView list, Action tap)
        {
            if (list.Header is View header)
                ShowView(header, tap);
            ITemplatedItemsList<Cell> groups = list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < groups.Count; g++)
                {
                    var group = groups.GetGroup(g);
                    Row(() => ShowCell(group.HeaderContent, null), "# ");
                    for (var i = 0; i < group.Count && i < MaxRows; i++)
                    {
                        var (groupIndex, index, cell) = (g, i, group[i]);
                        Actions(cell, Row(() => ShowCell(cell, cell.IsEnabled ? () => list.NotifyRowTapped(groupIndex, index, cell) : (Action)null), "* "));
                    }
                }
            }
            else
            {
                for (var i = 0; i < groups.Count && i < MaxRows; i++)
                {
                    var (index, cell) = (i, groups[i]);
                    Actions(cell, Row(() => ShowCell(cell, cell.IsEnabled ? () => list.NotifyRowTapped(index, cell) : (Action)null), "* "));
                }
                if (groups.Count > MaxRows)
                    Line($"(and {groups.Count - MaxRows} more rows)");
            }
            if (list.Footer is View footer)
                ShowView(footer, tap);
        }

        /// <summary>
        /// A row's context actions (a long press on the phone) go under it, named with the row's
        /// texts so that each row's can be told apart ("tap Delete Pre-Departure").
        /// </summary>
        void Actions(Cell cell, string row)
        {
            foreach (var item in cell.ContextActions)
                Touch($"- [ {item.Text} ]", $"{item.Text} {row}", item.IsEnabled ? () => ((IMenuItemController)item).Activate() : (Action)null);
        }

        void ShowCell(Cell cell, Action tap)
        {
            switch (cell)
            {
                case TextCell text:
                    Touch(string.IsNullOrEmpty(text.Detail) ? text.Text : $"{text.Text} | {text.Detail}", text.Text ?? string.Empty, tap);
                    break;
                case ViewCell viewCell:
                    ShowView(viewCell.View, tap);
                    break;
            }
        }

        void ShowItems(ItemsView items, Action tap)
        {
            var structured = items as StructuredItemsView;
            ShowHeaderOrFooter(structured?.Header, structured?.HeaderTemplate, items, tap);
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (source.Count == 0)
                ShowHeaderOrFooter(items.EmptyView, items.EmptyViewTemplate, items, tap);
            if (items is CarouselView carousel)
            {
                Line($"(item {carousel.Position + 1} of {source.Count})");
                source = source.Skip(carousel.Position).Take(1).ToList();
            }
            var grouped = (items as GroupableItemsView)?.IsGrouped == true;
            foreach (var item in source.Take(MaxRows))
            {
                if (grouped)
                {
                    Row(() => ShowView(RowView(items, item, ((GroupableItemsView)items).GroupHeaderTemplate), null), "# ");
                    foreach (var member in ((item as IEnumerable) ?? Enumerable.Empty<object>()).Cast<object>().Take(MaxRows))
                        Row(() => ShowView(RowView(items, member, items.ItemTemplate), Select(items, member) ?? tap), "* ");
                }
                else
                {
                    Row(() => ShowView(RowView(items, item, items.ItemTemplate), Select(items, item) ?? tap), "* ");
                }
            }
            if (source.Count > MaxRows)
                Line($"(and {source.Count - MaxRows} more rows)");
            ShowHeaderOrFooter(structured?.Footer, structured?.FooterTemplate, items, tap);
        }

        /// <summary>
        /// A touch on a row of a CollectionView selects it, as the Android renderer does.
        /// </summary>
        static Action Select(ItemsView items, object item)
        {
            if (!(items is SelectableItemsView selectable) || selectable.SelectionMode == SelectionMode.None)
                return null;
            if (selectable.SelectionMode == SelectionMode.Single)
                return () => selectable.SelectedItem = item;
            return () =>
            {
                if (!selectable.SelectedItems.Remove(item))
                    selectable.SelectedItems.Add(item);
            };
        }

        void ShowHeaderOrFooter(object content, DataTemplate template, ItemsView items, Action tap)
        {
            if (content is View view)
                ShowView(view, tap);
            else if (content != null)
                ShowView(RowView(items, content, template), tap);
        }

        /// <summary>
        /// The view a template makes for an item, made once per item as the renderer keeps it.
        /// </summary>
        View RowView(ItemsView items, object item, DataTemplate template)
        {
            var views = _rowViews.GetValue(items, _ => new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
            if (views.TryGetValue(item, out var view))
                return view;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, items);
            view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            view.Parent = items;
            views[item] = view;
            return view;
        }

        /// <summary>
        /// A row's texts go on one line, starting with the mark; they are returned.
        /// </summary>
        string Row(Action show, string mark)
        {
            var first = _lines.Count;
            var firstTap = _taps.Count;
            _inRow++;
            show();
            _inRow--;
            var texts = string.Join(" ", Enumerable.Range(firstTap, _taps.Count - firstTap).Where(i => !_unnamed.Contains(i)).Select(i => _taps[i].Text));
            foreach (var i in _unnamed.Where(i => i >= firstTap).ToList())
            {
                _taps[i] = ($"{_taps[i].Text} {texts}", _taps[i].Tap);
                _unnamed.Remove(i);
            }
            var parts = _lines.Skip(first).ToList();
            _lines.RemoveRange(first, parts.Count);
            if (parts.Count > 0)
                _lines.Add(mark + string.Join(" | ", parts));
            return texts;
        }

        /// <summary>
        /// The name of a control that shows no text; without one, the kind, and in a row the row's
        /// texts are added to it when the row is done (so "tap check Fuel Level" finds it).
        /// </summary>
        string Unnamed(Element element, string kind)
        {
            var name = NameOf(element);
            if (name != null)
                return name;
            _unnamed.Add(_taps.Count);
            return kind;
        }

        /// <summary>
        /// What tells an icon apart: the file of the image it shows, else the command it is bound to.
        /// </summary>
        static string IconName(Element element)
        {
            var image = ImageName((element as Image)?.Source) ?? ((IElementController)element).LogicalChildren.Select(IconName).FirstOrDefault(n => n != null);
            if (image != null || !(element is View view))
                return image;
            var command = view.GetType().GetField("CommandProperty", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;
            return (command == null ? null : BoundPath(view, command)) ?? view.GestureRecognizers.OfType<TapGestureRecognizer>().Select(r => BoundPath(r, TapGestureRecognizer.CommandProperty)).FirstOrDefault(p => p != null);
        }

        static readonly MethodInfo GetContext = typeof(BindableObject).GetMethod("GetContext", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// The path a property is bound to, if it is bound.
        /// </summary>
        static string BoundPath(BindableObject bindable, BindableProperty property)
        {
            var context = GetContext.Invoke(bindable, new object[] { property });
            return (context?.GetType().GetField("Binding")?.GetValue(context) as Binding)?.Path;
        }

        /// <summary>
        /// The text of the label just before a view in its layout.
        /// </summary>
        static string LabelBeside(View view)
        {
            var siblings = view.Parent == null ? new List<Element>() : ((IElementController)view.Parent).LogicalChildren.ToList();
            var index = siblings.IndexOf(view);
            return index > 0 && siblings[index - 1] is Label label && !string.IsNullOrWhiteSpace(label.Text) ? label.Text : null;
        }

        static string ImageName(ImageSource source)
        {
            return source is FileImageSource file && !string.IsNullOrEmpty(file.File) ? System.IO.Path.GetFileNameWithoutExtension(file.File) : null;
        }

        static string NameOf(Element element)
        {
            var name = element.AutomationId ?? element.StyleId;
            return string.IsNullOrEmpty(name) ? null : name;
        }

        void Touch(string shown, string text, Action tap)
        {
            Line(shown);
            _taps.Add((text ?? string.Empty, tap));
        }

        void Line(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
                _lines.Add(text.Replace("\r", string.Empty).Replace("\n", " / ").Trim());
        }
    }
}
