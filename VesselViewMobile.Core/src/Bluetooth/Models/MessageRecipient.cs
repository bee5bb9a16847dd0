/*
 * Plain holder for a recipient name and a service UUID string.
 */
namespace VesselViewMobile.Core.Bluetooth.Models
{
    public class MessageRecipient
    {
        public string Name { get; set; }
        public string SerivceUUID { get; set; }

        public MessageRecipient()
        {
        }
    }
}
