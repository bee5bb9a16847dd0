namespace VesselViewMobile.Shared.BLE
{
    /// <summary>
    /// States of the module link, sent with BLE_STATE_CHANGED. The order counts: every state
    /// before Connecting means no connection is under way, so a scan that times out then is
    /// reported as ScanTimout.
    /// </summary>
    public enum BLEStates
    {
        Idle,
        Scanning,
        ScanTimout,
        Disconnecting,
        Disconnected,
        DisconnectComplete,
        Connecting,
        AutoConnection,
        Connected,
        ServiceDiscovery_Complete,
        CharacteristicsDiscovered,
        ConnectedAndReady,
        Subscribing,
        Subscribed,
        Unsubscribed,
        ReadComplete,
        WriteComplete
    }
}
