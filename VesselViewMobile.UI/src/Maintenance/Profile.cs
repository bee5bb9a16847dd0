using System.Collections.ObjectModel;

namespace VesselViewMobile.UI.Features.Maintenance
{
    /// <summary>
    /// A saved boat profile offered for maintenance, with its engine slots 1 to 4.
    /// </summary>
    public class Profile
    {
        public string ProfileId { get; set; }

        public string BoatName { get; set; }

        public ObservableCollection<Engine> Engines { get; set; }
    }
}
