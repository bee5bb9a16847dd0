/*
 * Declares one parameterless void method, BuzzPhone.
 */
namespace VesselViewMobile.Core.DeviceInfo
{
    public interface IBuzz
    {
        void BuzzPhone();
    }
}
