namespace VesselViewMobile.UI.Features.History
{
    /// <summary>
    /// What a timeline entry stands for: a kind of moment, a maintenance log or a day checklist.
    /// </summary>
    public enum CalendarEventType
    {
        PhotoMoment,
        FishMoment,
        GeoMoment,
        HazardMoment,
        SpeedMoment,
        FuelMoment,
        Maintenance,
        Checklist
    }
}
