/*
 * Stores a preferred dealer record in Realm and tracks changes to it. Each Set method changes its
 * fields inside a single Realm write transaction and stamps LastModifiedDate with the current UTC
 * ticks. SetLastModifiedDate and SetDataFromCloud instead store the timestamp they are given. All
 * Set methods except SetContactPermission then broadcast "PreferredDealerUpdated" with the dealer
 * Id over MessagingCenter, while Save and Remove broadcast only when asked. The setters go through
 * this.Realm, so they expect an object that a Realm already manages.
 */
using System;
using RealmDAL.Repository;
using GenericDataAccess;
using GenericDataAccess.Dealer;
using Realms;
using Xamarin.Forms;
using VesselViewMobile.Cloud.Models.V1.Models.PreferredDealer;

namespace RealmDAL.Models.Dealer
{
    [Explicit]
    public class RealmPreferredDealer : RealmObject, IPreferredDealer
    {
        /// <summary>
        /// Created on the first Save or Remove and reused afterwards.
        /// </summary>
        RealmRepository<RealmPreferredDealer> _repo;

        [Preserve]
        public RealmPreferredDealer()
        {
        }


        [Preserve]
        public string Address { get; set; }

        [Preserve]
        public string City { get; set; }

        [Preserve]
        public string Country { get; set; }

        [Preserve]
        [PrimaryKey()]
        public string Id { get; set; }

        [Preserve]
        public double Latitude { get; set; }

        [Preserve]
        public double Longitude { get; set; }

        [Preserve]
        public string Name { get; set; }

        [Preserve]
        public string Phone { get; set; }

        [Preserve]
        public string Postal { get; set; }

        [Preserve]
        public string State { get; set; }

        [Preserve]
        public string Url { get; set; }

        [Preserve]
        public bool ContactPermission { get; set; }

        public void SetContactPermission(bool value)
        {
            // Only this setter clears IsSynced along with its change, and it sends no update
            // message.
            this.Realm.Write(() =>
            {
                this.ContactPermission = value;
                this.IsSynced = false;
                // LastModifiedDate holds UTC DateTime ticks, which are 100-nanosecond units
                // counted from the start of DateTime's range.
                this.LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        public void Remove()
        {
            Remove(false);
        }

        public void Remove(bool notifyMapPins)
        {
            // Id is read before the repository removes the object, so the message can still carry
            // it afterwards.
            var prefDealerId = this.Id;


            if (_repo == null)
            {
                _repo = new RealmRepository<RealmPreferredDealer>();
            }
            _repo.Remove(this);

            if (notifyMapPins)
            {
                // Receivers subscribed with sender type RealmPreferredDealer and argument type
                // string get the removed dealer's Id.
                MessagingCenter.Send<RealmPreferredDealer, string>(this, "PreferredDealerUpdated", prefDealerId);
            }
        }

        public void Save()
        {
            Save(false);
        }

        /// <summary>
        /// When notifyMapPins is false no message is sent, so listeners learn of the save only when
        /// the flag is true.
        /// </summary>
        public void Save(bool notifyMapPins)
        {
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmPreferredDealer>();
            }
            _repo.Save(this);

            if (notifyMapPins)
            {
                MessagingCenter.Send<RealmPreferredDealer, string>(this, "PreferredDealerUpdated", this.Id);
            }
        }

        [Preserve]
        public string UserId { get; set; }

        [Preserve]
        public bool IsDeleted { get; set; }

        [Preserve]
        public bool IsSynced { get; set; }

        [Preserve]
        public long LastModifiedDate { get; set; }

        public void SetUserId(string value)
        {
            this.Realm.Write(() =>
            {
                this.UserId = value;
                this.LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
            MessagingCenter.Send<RealmPreferredDealer, string>(this, "PreferredDealerUpdated", this.Id);
        }

        public void SetIsDeleted(bool value)
        {
            this.Realm.Write(() =>
            {
                this.IsDeleted = value;
                this.LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });

            MessagingCenter.Send<RealmPreferredDealer, string>(this, "PreferredDealerUpdated", this.Id);
        }

        public void SetIsSynced(bool value)
        {
            this.Realm.Write(() =>
            {
                this.IsSynced = value;
                this.LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });

            MessagingCenter.Send<RealmPreferredDealer, string>(this, "PreferredDealerUpdated", this.Id);
        }

        public void SetLastModifiedDate(long value)
        {
            this.Realm.Write(() =>
            {
                // Stores the given value as it is, without taking the time from the clock.
                this.LastModifiedDate = value;
            });
            MessagingCenter.Send<RealmPreferredDealer, string>(this, "PreferredDealerUpdated", this.Id);
        }

        /// <summary>
        /// Copies a cloud record over this one in a single transaction. The object's Id is left
        /// unchanged and is used in the message.
        /// </summary>
        public void SetDataFromCloud(string userId, PreferredDealerViewModel data)
        {
            this.Realm.Write(() =>
            {
                this.UserId = userId;
                this.Address = data.Address;
                this.City = data.City;
                this.ContactPermission = data.ContactPermission;
                this.Country = data.Country;
                this.Latitude = (double)data.Latitude;
                this.Longitude = (double)data.Longitude;
                this.Name = data.Name;
                this.Phone = data.Phone;
                this.Postal = data.Postal;
                this.State = data.State;
                this.Url = data.Url;
                this.IsDeleted = data.IsDeleted;
                // The cloud's own timestamp is kept instead of the local clock. IsSynced is set
                // true because the fields now match the cloud copy.
                this.LastModifiedDate = data.LastModifiedDate;
                this.IsSynced = true;
            });
            MessagingCenter.Send<RealmPreferredDealer, string>(this, "PreferredDealerUpdated", this.Id);
        }
    }
}
