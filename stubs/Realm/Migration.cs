// Stand-in for the Realm object database's Migration.
namespace Realms
{
    public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

    /// <summary>
    /// Given to the migration callback: OldRealm is a read-only copy of the file as it was,
    /// NewRealm is the file being opened; both are read through All(className).
    /// </summary>
    public class Migration
    {
        internal Migration(Realm oldRealm, Realm newRealm)
        {
            OldRealm = oldRealm;
            NewRealm = newRealm;
        }

        public Realm OldRealm { get; }

        public Realm NewRealm { get; }
    }
}
