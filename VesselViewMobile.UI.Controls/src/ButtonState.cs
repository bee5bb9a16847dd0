namespace VesselViewMobile.UI.Controls.Common
{
    /// <summary>
    /// The states of a MultiStateButton, one per state image, in the order a tap steps through
    /// them.
    /// </summary>
    public enum ButtonState
    {
        empty,
        good,
        warning,
        error
    }
}
