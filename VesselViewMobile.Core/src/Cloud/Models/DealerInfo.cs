/*
 * Extends Dealer with five string lists describing a dealer; none is created here, so each stays
 * null until it is assigned.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Core.Cloud.Models
{
    public class DealerInfo : Dealer
    {
        public List<string> Services { get; set; }
        public List<string> Sales { get; set; }
        public List<string> SpokenLanguages { get; set; }
        public List<string> BoatBrands { get; set; }
        public List<string> Amenities { get; set; }

        public DealerInfo() : base()
        {

        }
    }
}
