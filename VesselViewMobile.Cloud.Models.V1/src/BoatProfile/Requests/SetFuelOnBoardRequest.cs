/*
 * Sets FuelOnBoard for the profile named by BoatProfileId. LastSyncDate is a DateTime, unlike the
 * long LastModifiedDate on the profile models.
 */
using System;
namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile.Requests
{
    public class SetFuelOnBoardRequest
    {
        public string DeviceId { get; set; }
        public string UserId { get; set; }
        public string BoatProfileId { get; set; }
        public DateTime LastSyncDate { get; set; }
        public double FuelOnBoard { get; set; }
    }
}
