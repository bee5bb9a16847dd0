/*
 * One characteristic of a GATTService, known only by its Uuid string.
 */
namespace VesselViewMobile.Shared.Data.Models
{
    public class GATTServiceCharacteristic
    {
        public string Uuid { get; set; }
    }
}
