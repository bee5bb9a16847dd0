/*
 * Extension methods that map locally stored preferred dealers into cloud view models; the list
 * overload calls the single-item overload once per dealer, so both share one field mapping.
 */
using System.Collections.Generic;
using GenericDataAccess.Dealer;
using VesselViewMobile.Cloud.Models.V1.Models.PreferredDealer;

namespace VesselViewMobile.Cloud.V1.Mappers
{
	public static class PreferredDealerMapper
	{

		/// <summary>
		/// The dealer Id fills both RealmId and DealerId.
		/// </summary>
		public static PreferredDealerViewModel MapToViewModel(this IPreferredDealer dealer)
		{
            // Latitude and Longitude are converted to decimal by an explicit cast, while every
            // other field is copied as it is.
            return new PreferredDealerViewModel
            {
                RealmId = dealer.Id,
                DealerId = dealer.Id,
                Address = dealer.Address,
                City = dealer.City,
                Country = dealer.Country,
                Latitude = (decimal)dealer.Latitude,
                Longitude = (decimal)dealer.Longitude,
                Name = dealer.Name,
                Phone = dealer.Phone,
                Postal = dealer.Postal,
                State = dealer.State,
                Url = dealer.Url,
                ContactPermission = dealer.ContactPermission,
                IsDeleted = dealer.IsDeleted,
                LastModifiedDate = dealer.LastModifiedDate
            };
        }

		/// <summary>
		/// A null list throws on the loop; an empty list gives an empty result.
		/// </summary>
		public static List<PreferredDealerViewModel> MapToViewModel(this List<IPreferredDealer> dealers)
		{
			// A new list is built on each call, so callers can change it without touching the
			// input list.
			var response = new List<PreferredDealerViewModel>();

			foreach (var d in dealers)
			{
				// Output keeps input order, one entry per dealer; a null entry throws when its Id
				// is read.
				response.Add(d.MapToViewModel());
			}

			return response;
		}

	}
}
