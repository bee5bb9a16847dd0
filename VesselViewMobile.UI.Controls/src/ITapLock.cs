namespace VesselViewMobile.UI.Controls.Common
{
    /// <summary>
    /// A view or view model that guards its tap handlers with AcquireTapLock/ReleaseTapLock.
    /// </summary>
    public interface ITapLock
    {
        TapLockVars TapLockVars { get; set; }
    }

    /// <summary>
    /// A value, so an ITapLock's auto-property starts unlocked and the extensions write it back
    /// after each change.
    /// </summary>
    public struct TapLockVars
    {
        public bool Locked { get; set; }
    }
}
