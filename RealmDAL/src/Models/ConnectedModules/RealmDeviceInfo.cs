/*
 * Persists a discovered device's name, address, signal strength and a distance derived from that
 * strength, and saves or removes itself through a repository it creates on first use. Setting RSSI
 * recomputes Distance at once, so the two values stay in step.
 */
using GenericDataAccess;
using GenericDataAccess.ConnectedModules;
using RealmDAL.Repository;
using Realms;
using System;
using System.Collections.Generic;

namespace RealmDAL.Models.ConnectedModules
{
    [Explicit]
    public class RealmDeviceInfo : RealmObject, IDeviceInfo
    {
        [Preserve]
        public string Name { get; set; }
        [Preserve]
        public string Address { get; set; }
        [Preserve]
        private int _rssi { get; set; }
        public int RSSI
        {
            get { return _rssi; }
            set
            {
                _rssi = value;
                // Distance is 10^((RSSI + 54) / -25): an RSSI of -54 gives 10^0 = 1, and -79 gives
                // 10^1 = 10, so weaker signals give larger distances.
                EstimateRSSIDistance();
            }
        }
        [Preserve]
        public double Distance { get; set; }
        [Preserve]
        public string Id { get; set; }
        [Ignored]
        public string ProfileBoatName { get; set; }

        private RealmRepository<RealmDeviceInfo> _repo;

        public void Save()
        {
            // A missing or empty Id gets a fresh GUID string before the first save.
            if(String.IsNullOrEmpty(this.Id))
            {
                this.Id = System.Guid.NewGuid().ToString();
            }
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmDeviceInfo>();
            }
            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmDeviceInfo>();
            }
            _repo.Remove(this);
        }

        private void EstimateRSSIDistance()
        {
            Distance = Math.Pow(10, (RSSI - -54d) / (-25d));
        }

        [Preserve]
        public RealmDeviceInfo()
        {

        }



    }
}
