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
		public static PreferredDealerViewModel MapToViewModel(this IPreferredDealer _dealer)
		{
            return new PreferredDealerViewModel
            {
                RealmId = _dealer.Id,
                DealerId = _dealer.Id,
                Address = _dealer.Address,
                City = _dealer.City,
                Country = _dealer.Country,
                Latitude = (decimal)_dealer.Latitude,
                Longitude = (decimal)_dealer.Longitude,
                Name = _dealer.Name,
                Phone = _dealer.Phone,
                Postal = _dealer.Postal,
                State = _dealer.State,
                Url = _dealer.Url,
                ContactPermission = _dealer.ContactPermission,
                IsDeleted = _dealer.IsDeleted,
                LastModifiedDate = _dealer.LastModifiedDate
            };
        }

		/// <summary>
		/// A null list throws on the loop; an empty list gives an empty result.
		/// </summary>
		public static List<PreferredDealerViewModel> MapToViewModel(this List<IPreferredDealer> _dealers)
		{
			var response = new List<PreferredDealerViewModel>();

			foreach (var d in _dealers)
			{
				response.Add(d.MapToViewModel());
			}

			return response;
		}

	}
}
