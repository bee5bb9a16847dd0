namespace VesselViewMobile.Shared.Device
{
    /// <summary>
    /// The phone's own settings: its clock format and the settings pages the app sends the user to.
    /// </summary>
    public interface ISystemSetting
    {
        bool CheckIs24TimeFormat();
        string GetDeviceTime_Format(string format);
        void NavToBlueToothSettings();
        void NavToLocationSettings();
    }
}
