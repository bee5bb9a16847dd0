/*
 * Seeds the Realm store with default data: per-user master checklists with their items, and a
 * shared list of maintenance items. The assembly-level Xamarin.Forms Dependency attribute
 * registers the class, so DependencyService can supply it wherever IInitialData is requested.
 * CreateInitialCheckListData runs only when the user has no non-deleted master checklist. It then
 * builds the Pre-Departure, Equipment and Winterizing lists and calls CreateAISCheckList for a
 * fourth. Each checklist is saved before its items, which carry its Id in MasterChecklistId and an
 * ascending Priority counted from 0. CreateInitialMaintenanceData takes no user and seeds eight
 * maintenance items only into an empty maintenance store.
 */
using System.Linq;
using GenericDataAccess;
using GenericDataAccess.Faults;
using RealmDAL.Models.Checklist;
using RealmDAL.Models.Profile.Maintenance;
using RealmDAL.Repository;

[assembly: Xamarin.Forms.Dependency(typeof(RealmDAL.RealmInitialData))]

namespace RealmDAL
{
    /// <summary>
    /// Allows the UnifiedDAL to create initial data specific to Realm.
    /// </summary>
    public class RealmInitialData : IInitialData
    {
        /// <summary>
        /// Creates the four default checklists for one user. Pre-Departure gets 12 items, Equipment
        /// 15, Winterizing 17, and the AIS list added by the final call gets 5. Every record,
        /// parent or item, is stamped with the same userId.
        /// </summary>
        public void CreateInitialCheckListData(string userId)
        {
            // The guard first filters the user's checklists by UserId and then looks only at ones
            // not marked deleted. A user whose checklists are all soft-deleted counts as having
            // none, so the defaults are created again alongside the deleted rows.
            if (new RealmRepository<RealmMasterChecklist>().FindBy(f => f.UserId == userId)
                .Any(cl => !cl.IsDeleted))
            {
                // Any live checklist, even one the user made themselves, skips all seeding,
                // including the AIS list.
                return;
            }

            // One counter numbers the items of the current checklist. It is reset before each new
            // checklist, so priorities are per list and not global.
            int priority = 0;
            var predeparture = new RealmMasterChecklist
            {
                Name = "Pre-Departure",
                UserId = userId
            };
            // The parent is saved before any item is built, and every item below copies
            // predeparture.Id into MasterChecklistId. Keep this order if items are added or moved.
            predeparture.Save();
            // Post-increment hands out the current value before raising it: this item gets
            // Priority 0 and the counter moves to 1, the next item gets 1, and so on.
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Fuel Level",
                Priority = priority++,
                MasterChecklistId = predeparture.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Oil Level",
                Priority = priority++,
                MasterChecklistId = predeparture.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Waste Water Level",
                Priority = priority++,
                MasterChecklistId = predeparture.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Fresh Water Level",
                Priority = priority++,
                MasterChecklistId = predeparture.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Battery Voltage",
                Priority = priority++,
                MasterChecklistId = predeparture.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Amount of PFDs on Board",
                Priority = priority++,
                MasterChecklistId = predeparture.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Boat Registration",
                Priority = priority++,
                MasterChecklistId = predeparture.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Functioning Navigation Lights",
                Priority = priority++,
                MasterChecklistId = predeparture.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Dock Lines",
                Priority = priority++,
                MasterChecklistId = predeparture.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Valid Fire Extinguisher",
                Priority = priority++,
                MasterChecklistId = predeparture.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Functioning Horn",
                Priority = priority++,
                MasterChecklistId = predeparture.Id
            }.Save();
            // The last item of the list uses the counter without incrementing, because nothing
            // reads it afterwards. Here that gives Priority 11, the twelfth value. An item
            // appended after this one must also use priority++, or two items would share a
            // priority.
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Anchor with Adequate Line",
                Priority = priority,
                MasterChecklistId = predeparture.Id
            }.Save();

            // Reset so Equipment items start again at 0 rather than continuing from 11.
            priority = 0;
            var equipment = new RealmMasterChecklist
            {
                Name = "Equipment",
                UserId = userId
            };
            // Saved before its items for the same reason as the Pre-Departure list: each item
            // below reads equipment.Id.
            equipment.Save();
            // First Equipment item, Priority 0. The fifteen items run from 0 to 14.
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Rafts/Floats",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Food",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Water",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Ice",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Cooler",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Towels",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Identification",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Money",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Phone",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Drinks",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Sunglasses",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Sunscreen",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Footwear",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Camera",
                Priority = priority++,
                MasterChecklistId = equipment.Id
            }.Save();
            // Final Equipment item: no increment, so it takes Priority 14.
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Shirt",
                Priority = priority,
                MasterChecklistId = equipment.Id
            }.Save();

            // Reset again so Winterizing items are numbered from 0.
            priority = 0;
            var winterizing = new RealmMasterChecklist
            {
                Name = "Winterizing",
                UserId = userId
            };
            // Saved before its items, which all reference winterizing.Id.
            winterizing.Save();
            // Winterizing holds seventeen items, numbered 0 through 16 in the order they appear
            // here.
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Wash Boat",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();

            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Wax Hull and Deck",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Clean Upholstery and Carpet",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Clean and Drain Bilge",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Empty Water Tanks",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Clean Storage Compartments",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Fill Permanent Fuel Tanks",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Add Fuel Stabilizer",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Remove Prop and Inspect",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Lubricate Prop Shaft",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Flush Engine with Fresh Water",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Inspect and Lubricate Trim Mechanisms",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Change Transmission/Gear Case Lubricant",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Winterize Cooling System with Antifreeze",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Unhook or Remove Battery",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Check All Belts and Hoses",
                Priority = priority++,
                MasterChecklistId = winterizing.Id
            }.Save();
            // Last Winterizing item: it reads the counter without incrementing and gets Priority
            // 16.
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Check Manual for Boat-Specific Requirements",
                Priority = priority,
                MasterChecklistId = winterizing.Id
            }.Save();

            // The AIS list is created last, so it follows the other three lists in save order. It
            // shares this method's guard only because it is called here.
            CreateAISCheckList(userId);
        }

        /// <summary>
        /// Builds the five-item AIS checklist for a user. This method has no existence check of its
        /// own. Calling it directly, outside CreateInitialCheckListData, adds another copy of the
        /// list each time.
        /// </summary>
        public void CreateAISCheckList(string userId)
        {
            // A local counter, independent of the one in CreateInitialCheckListData, so these
            // items are numbered 0 through 4 whatever ran before.
            int priority = 0;
            var ais = new RealmMasterChecklist
            {
                Name = "Aquatic Invasive Species Prevention",
                UserId = userId
            };
            // Saved first so the items below can take ais.Id as their MasterChecklistId.
            ais.Save();

            // Priority 0. Each following item in this method is one higher.
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Clean your watercraft",
                Priority = priority++,
                MasterChecklistId = ais.Id
            }.Save();

            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Drain all water",
                Priority = priority++,
                MasterChecklistId = ais.Id
            }.Save();

            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Dry if possible",
                Priority = priority++,
                MasterChecklistId = ais.Id
            }.Save();

            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Dispose of unused bait into trash",
                Priority = priority++,
                MasterChecklistId = ais.Id
            }.Save();

            // Final AIS item: no increment, Priority 4.
            new RealmMasterChecklistItem
            {
                UserId = userId,
                Name = "Keep drain plugs out",
                Priority = priority,
                MasterChecklistId = ais.Id
            }.Save();
        }

        /// <summary>
        /// Seeds the maintenance item catalogue. Unlike the checklist methods it takes no user id
        /// and sets no UserId, so the records it writes are shared rather than owned by one user.
        /// </summary>
        public void CreateInitialMaintenanceData()
        {
            // The repository is kept in a local only for the emptiness check below. The items
            // themselves are written through their own Save calls.
            var maintenanceRepo = new RealmRepository<RealmMaintenanceItem>();
            // The check is all-or-nothing. Any existing maintenance item at all, seeded or not,
            // and whether or not it is deleted, makes the method return without adding anything. A
            // partly seeded or edited catalogue is left as it is.
            if (maintenanceRepo.GetAll().Any())
            {
                return;
            }

            // Each of the eight entries sets both InspectInterval and ReplaceInterval. In every
            // entry at least one of the two is positive, and the other is either positive or -1.
            new RealmMaintenanceItem
            {
                ShortName = "Oil",
                LongName = "Engine Oil and Filter",
                InspectInterval = -1,
                ReplaceInterval = 100
            }.Save();

            new RealmMaintenanceItem
            {
                ShortName = "Belt",
                LongName = "Accessory Drive Belt",
                InspectInterval = 100,
                ReplaceInterval = 300
            }.Save();

            // For this entry the two values are the reverse of the oil entry: the inspect interval
            // carries the number and the replace interval is -1.
            new RealmMaintenanceItem
            {
                ShortName = "Anodes",
                LongName = "Corrosion Control Anodes",
                InspectInterval = 100,
                ReplaceInterval = -1
            }.Save();

            new RealmMaintenanceItem
            {
                ShortName = "Fuel Filter",
                LongName = "Low Pressure Fuel Filter",
                InspectInterval = 100,
                ReplaceInterval = -1
            }.Save();

            new RealmMaintenanceItem
            {
                ShortName = "Spark Plugs",
                LongName = "Spark Plugs",
                InspectInterval = 100,
                ReplaceInterval = 300
            }.Save();

            new RealmMaintenanceItem
            {
                ShortName = "Thermostat",
                LongName = "Thermostat",
                InspectInterval = 100,
                ReplaceInterval = -1
            }.Save();

            new RealmMaintenanceItem
            {
                ShortName = "Gearcase Lube",
                LongName = "Gearcase Lubricant",
                InspectInterval = -1,
                ReplaceInterval = 100
            }.Save();

            // Last of the eight entries. Entries are saved in the order written, and no ordering
            // field is set on them.
            new RealmMaintenanceItem
            {
                ShortName = "Impeller",
                LongName = "Water Pump Impeller",
                InspectInterval = -1,
                ReplaceInterval = 300
            }.Save();
        }
    }
}
