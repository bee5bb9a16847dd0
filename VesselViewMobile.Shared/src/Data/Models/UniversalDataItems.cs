namespace VesselViewMobile.Shared.Data.Models
{
    /// <summary>
    /// The universal data item definitions file, as read from the app's files.
    /// </summary>
    public class UniversalDataItems
    {
        public UDISmartCraftDataItem[] SmartCraftDataItem { get; set; }
    }
}
