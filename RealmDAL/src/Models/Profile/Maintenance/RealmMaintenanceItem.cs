/*
 * Persists one maintenance item definition in Realm: a short name, a long name, and inspect and
 * replace intervals, keyed by a string Id. Every instance, including ones Realm builds through the
 * parameterless constructor, gets its own repository, which Save and Remove pass the object to.
 * Save gives the item a GUID key the first time it is saved. ShortNameLocalized turns the stored
 * short name into a display string by parsing it into MaintenanceType and picking the matching
 * resource string.
 */
using System;
using System.Reflection;
using GenericDataAccess;
using GenericDataAccess.Profile.Maintenance;
using Realms;
using RealmDAL.Repository;

namespace RealmDAL.Models.Profile.Maintenance
{
    [Explicit]
    public class RealmMaintenanceItem : RealmObject, IRealmObject, IMaintenanceItem
    {
        public string ShortName { get; set; }

        public string ShortNameLocalized
        {
            get
            {
                // ShortName is stored with spaces, so they are stripped before parsing against the
                // enum names, ignoring case; e.g. "Gearcase Lube" parses as GearCaseLube. A null ShortName or an
                // unknown name throws here, not a fallback.
                MaintenanceType mi =
                    (MaintenanceType)Enum.Parse(typeof(MaintenanceType), ShortName.Replace(" ", ""), true);

                // Each MaintenanceType case returns one AppResources string, so adding an enum
                // value needs a new case here.
                switch (mi)
                {
                    case MaintenanceType.Oil:
                        return VesselViewMobile.Globalization.Resx.AppResources.MaintOil;
                    case MaintenanceType.Belt:
                        return VesselViewMobile.Globalization.Resx.AppResources.MaintBelt;
                    case MaintenanceType.Anodes:
                        return VesselViewMobile.Globalization.Resx.AppResources.MaintAnodes;
                    case MaintenanceType.FuelFilter:
                        return VesselViewMobile.Globalization.Resx.AppResources.MaintFuelFilter;
                    case MaintenanceType.SparkPlugs:
                        return VesselViewMobile.Globalization.Resx.AppResources.MaintSparkPlugs;
                    case MaintenanceType.Thermostat:
                        return VesselViewMobile.Globalization.Resx.AppResources.MaintThermostat;
                    case MaintenanceType.GearCaseLube:
                        return VesselViewMobile.Globalization.Resx.AppResources.MaintGearcaseLube;
                    case MaintenanceType.Impeller:
                        return VesselViewMobile.Globalization.Resx.AppResources.MaintImpeller;
                    default:
                        // Reached when ShortName parses to a MaintenanceType value that has no
                        // case above.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public string LongName { get; set; }

        public int InspectInterval { get; set; }

        public int ReplaceInterval { get; set; }

        /// <summary>
        /// Joins the four fields with colons and ends with a colon, e.g. ShortName "Oil", LongName
        /// "Engine oil", intervals 100 and 200 give "Oil:Engine oil:100:200:".
        /// </summary>
        public override string ToString()
        {
            return ShortName + ":" + LongName + ":" + InspectInterval.ToString() + ":" + ReplaceInterval.ToString() +
                   ":";
        }

        [Preserve]
        public RealmMaintenanceItem()
        {
            // Save and Remove use _repo without a null check, so it has to be created here rather
            // than lazily.
            _repo = new RealmRepository<RealmMaintenanceItem>();
        }


        public void Save()
        {
            // A key is made only when Id is null or empty, so saving again keeps the same primary
            // key and updates that record instead of adding a second one.
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }

            _repo.Save(this);
        }

        public void Remove()
        {
            _repo.Remove(this);
        }

        #region Realm Methods/Members

        private RealmRepository<RealmMaintenanceItem> _repo;

        [PrimaryKey]
        [Preserve]
        [WovenProperty]
        public string Id { get; set; }

        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<RealmMaintenanceItem>();
        }

        #endregion
    }
}
