using System;
using VesselViewMobile.Cloud.Models.V1.Models.Moment;

namespace GenericDataAccess.Moments
{
    /// <summary>
    /// A moment the user captured: where and when, with a note and maybe a picture. A plain one
    /// marks a location.
    /// </summary>
    public interface IMoment : IDataObject, IOwnedSyncable, IDatedSyncable, IUntrackedSyncable
    {
        string Id { get; }
        MomentType Type { get; set; }
        DateTimeOffset TimeStamp { get; set; }
        DateTimeOffset TimeStampLocal { get; }
        double Latitude { get; set; }
        double Longitude { get; set; }
        string Description { get; set; }
        string ImagePath { get; set; }
        string GetShareText(bool isMetric);
        void SetDataFromCloud(string userId, BaseMomentViewModel data);
    }
}
