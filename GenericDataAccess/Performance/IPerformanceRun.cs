using System;
using VesselViewMobile.Cloud.Models.V1.Models.PerformanceRun;

namespace GenericDataAccess.Performance
{
    /// <summary>
    /// A timed run from rest up to Speed (mph); Time is in milliseconds.
    /// </summary>
    public interface IPerformanceRun : IDataObject, IOwnedSyncable, IDatedSyncable, IUntrackedSyncable
    {
        string Id { get; }
        string ProfileId { get; }
        string BoatName { get; }
        int Speed { get; }
        int Time { get; }
        string TimeSec { get; }
        DateTimeOffset TimestampLocal { get; }
        string Notes { get; }
        void SetNotes(string value);
        void SetDataFromCloud(string userId, PerformanceRunViewModel data);
    }
}
