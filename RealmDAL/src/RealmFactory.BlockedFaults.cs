/*
 * Builds the Realm configuration for the blocked-fault database at schema version 22, whose
 * migration callback upgrades older stores in cumulative steps.
 */
using Realms;
using VesselViewMobile.Cloud.Models;
using System.Linq;
using Xamarin.Forms;
using GenericDataAccess;

namespace RealmDAL
{
	public partial class RealmFactory
	{
		public static RealmConfiguration MigrateOldBlockedFaults()
		{
			RealmConfiguration config = new RealmConfiguration("blockedfault.realm");
			config.SchemaVersion = 22;
			config.MigrationCallback = (Migration migration, ulong oldSchemaVersion) =>
			{
				// Both checks use <=, so a store at version 19 or lower runs this step and the
				// next one.
				if(oldSchemaVersion <= 19)
				{
					var allBlockedFaults = migration.NewRealm.All("RealmBlockedFault");
					foreach (dynamic fault in allBlockedFaults)
					{
						fault.UserId = "";
					}
				}

				if(oldSchemaVersion <= 21)
				{
					// Reads the old realm's records and marks each matching fault blocked through
					// the repository helper, without changing its last-modified date; deleted or
					// unmatched records are skipped.
					var oldFaults = migration.OldRealm.All("RealmBlockedFault").ToList();
					var helper = DependencyService.Get<IRepositoryHelper>();
					foreach(dynamic oldFault in oldFaults)
					{
						if(!oldFault.IsDeleted)
						{
							string profileId = oldFault.ProfileId;
							string faultKey = oldFault.FaultKey;
							int engineId = (int)oldFault.EngineId;
							var engineGenMakeSerial = helper.GetFault(profileId, faultKey, engineId, true);
							if(engineGenMakeSerial != null)
							{
								engineGenMakeSerial.SetIsBlockedNoLastModifiedDate(true);
							}
						}
					}
				}
			};
			return config;
		}
	}
}
