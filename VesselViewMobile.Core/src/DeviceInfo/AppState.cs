/*
 * Foreground or background state. Active aliases Foreground, so the two are equal.
 */
using GenericDataAccess.ConnectedModules;

namespace VesselViewMobile.Core.DeviceInfo
{
    public enum AppState { Foreground, Background, Active = Foreground }
}
