using System;
using Rg.Plugins.Popup.Pages;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Popups
{
    /// <summary>
    /// Asks for one line of text: Save closes the popup and gives the text to the callback,
    /// Cancel closes it and gives nothing.
    /// </summary>
    public class ModalEntryPage : PopupPage
    {
        private readonly Action<string> _onSave;
        private readonly string _emptyTextMessage;
        private readonly Entry _entry;
        private readonly Label _error;
        private bool _answered;

        /// <summary>
        /// With an emptyTextMessage, blank text is refused: the message shows and the popup stays
        /// open. Without one, blank text is saved as it is (clearing a note, say).
        /// </summary>
        public ModalEntryPage(string title, string placeholder, Action<string> onSave, string text, string emptyTextMessage = null)
        {
            _onSave = onSave;
            _emptyTextMessage = emptyTextMessage;
            BackgroundColor = PopupParts.Dim;
            CloseWhenBackgroundIsClicked = false;

            _entry = new Entry
            {
                Placeholder = placeholder,
                Text = text,
                TextColor = Color.White,
                PlaceholderColor = Color.Gray
            };
            _entry.Completed += (sender, e) => Save();

            _error = new Label { TextColor = PopupParts.Red, FontSize = 16, IsVisible = false };

            var cancelButton = PopupParts.Button(AppResources.Cancel, false);
            cancelButton.Clicked += (sender, e) => Cancel();
            var saveButton = PopupParts.Button(AppResources.Save, true);
            saveButton.Clicked += (sender, e) => Save();

            var layout = new StackLayout { Spacing = 15 };
            layout.Children.Add(PopupParts.Title(title));
            layout.Children.Add(_entry);
            layout.Children.Add(_error);
            layout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { cancelButton, saveButton }
            });

            Content = PopupParts.Card(layout);
        }

        private async void Save()
        {
            var text = _entry.Text ?? string.Empty;
            if (_answered)
            {
                return;
            }

            if (_emptyTextMessage != null && string.IsNullOrWhiteSpace(text))
            {
                _error.Text = _emptyTextMessage;
                _error.IsVisible = true;
                return;
            }

            _answered = true;
            await PopupParts.Close(this);
            _onSave?.Invoke(text);
        }

        private async void Cancel()
        {
            if (_answered)
            {
                return;
            }

            _answered = true;
            await PopupParts.Close(this);
        }
    }
}
