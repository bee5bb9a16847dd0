using System;
using Rg.Plugins.Popup.Pages;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Popups
{
    /// <summary>
    /// An alert shown through PopupNavigation: a title, a message and one or two buttons. A
    /// button closes the popup and then runs its action, so an action may push popups of its own.
    /// </summary>
    public class ModalAlertPage : PopupPage
    {
        private readonly Action _okAction;
        private readonly Action _cancelAction;
        private bool _answered;

        public ModalAlertPage(string title, string message, string okText)
            : this(title, message, okText, null, null, null)
        {
        }

        public ModalAlertPage(string title, string message, string okText, Action okAction)
            : this(title, message, okText, okAction, null, null)
        {
        }

        /// <summary>
        /// With closeWhenBackgroundIsClicked false only the button closes the alert.
        /// </summary>
        public ModalAlertPage(string title, string message, string okText, Action okAction, bool closeWhenBackgroundIsClicked)
            : this(title, message, okText, okAction, null, null)
        {
            CloseWhenBackgroundIsClicked = closeWhenBackgroundIsClicked;
        }

        /// <summary>
        /// A null cancelText shows the OK button alone.
        /// </summary>
        public ModalAlertPage(string title, string message, string okText, Action okAction, string cancelText, Action cancelAction = null)
            : this(title, message, okText, okAction, null, null, null, cancelText, cancelAction)
        {
        }

        /// <summary>
        /// The legal notice: links to the terms of use, the privacy policy and what is done with
        /// the user's information sit between the message and the buttons; a null URL hides its
        /// link. The links open the page and leave the alert up.
        /// </summary>
        public ModalAlertPage(string title, string message, string okText, Action okAction, string termsUrl, string privacyUrl,
            string doNotSellUrl, string cancelText, Action cancelAction)
        {
            _okAction = okAction;
            _cancelAction = cancelAction;
            BackgroundColor = PopupParts.Dim;

            var layout = new StackLayout { Spacing = 15 };
            layout.Children.Add(PopupParts.Title(title));
            layout.Children.Add(PopupParts.Message(message));

            AddLink(layout, AppResources.TermsOfUse, termsUrl);
            AddLink(layout, AppResources.PrivacyPolicy, privacyUrl);
            AddLink(layout, AppResources.WhatWeDoWithYourInfo, doNotSellUrl);

            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal };
            if (cancelText != null)
            {
                var cancelButton = PopupParts.Button(cancelText, false);
                cancelButton.Clicked += (sender, e) => Answer(_cancelAction);
                buttons.Children.Add(cancelButton);
            }

            var okButton = PopupParts.Button(okText, true);
            okButton.Clicked += (sender, e) => Answer(_okAction);
            buttons.Children.Add(okButton);
            layout.Children.Add(buttons);

            Content = PopupParts.Card(layout);
        }

        private static void AddLink(StackLayout layout, string text, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            var link = new Button { Text = text, TextColor = PopupParts.Red, BackgroundColor = Color.Transparent };
            link.Clicked += (sender, e) => Device.OpenUri(new Uri(url));
            layout.Children.Add(link);
        }

        /// <summary>
        /// Only the first button pressed counts; a second tap while the popup closes does nothing.
        /// </summary>
        private async void Answer(Action action)
        {
            if (_answered)
            {
                return;
            }

            _answered = true;
            await PopupParts.Close(this);
            action?.Invoke();
        }
    }
}
