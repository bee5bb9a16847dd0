/*
 * A dealer the user chose, synced with the cloud. Its fields are read-only here; the contact
 * permission, the cloud copy and saving each go through the methods below.
 */
using VesselViewMobile.Cloud.Models.V1.Models.PreferredDealer;

namespace GenericDataAccess.Dealer
{
    /// <summary>
    /// A dealer the user picked, kept with the address shown on the map.
    /// </summary>
    public interface IPreferredDealer : IDataObject, IOwnedSyncable, IDatedSyncable, IUntrackedSyncable
    {
        string Id { get; }
        string Name { get; }
        string Address { get; }
        string City { get; }
        string State { get; }
        string Postal { get; }
        string Country { get; }
        string Phone { get; }
        string Url { get; }
        double Latitude { get; }
        double Longitude { get; }
        bool ContactPermission { get; }
        /// <summary>
        /// This overload of IDataObject.Save adds a flag that, by its name, asks for the map pins
        /// to be told of the change.
        /// </summary>
        void Save(bool notifyMapPins);
        void SetContactPermission(bool value);
        void SetDataFromCloud(string userId, PreferredDealerViewModel data);
    }
}
