using System;

namespace VesselViewMobile.UI.Controls.Popups
{
    /// <summary>
    /// The alert shown when the module connection drops. Its own type lets the navigation page
    /// find it on the popup stack and clear it once the module connects again.
    /// </summary>
    public class ModalDisconnectedPage : ModalAlertPage
    {
        public ModalDisconnectedPage(string title, string message, string okText, Action okAction, bool closeWhenBackgroundIsClicked)
            : base(title, message, okText, okAction, closeWhenBackgroundIsClicked)
        {
        }
    }
}
