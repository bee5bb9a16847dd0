/*
 * A generic repository over Realm for one object type. The constructor gets that type's
 * configuration and opens one Realm instance, which the query and bulk-removal methods use. Save
 * and Remove instead use the Realm that an object already belongs to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using GenericDataAccess;
using Realms;

namespace RealmDAL.Repository
{
    public class RealmRepository<T> : IRealmRepository<T> where T : RealmObject, IRealmObject
    {
        private readonly Realm _realm;
        private RealmConfiguration _config;

        public Realm Realm { get { return _realm; } }
        public RealmConfiguration RealmConfig { get { return _config; } }

        public RealmRepository()
        {
            _config = RealmFactory.GetConfiguration(typeof(T));
            _realm = Realm.GetInstance(_config);
        }

        public virtual void Save(RealmObject realmObject)
        {
            var realm = realmObject.Realm;
            // An unmanaged object has no Realm, so it goes to the repository's own instance. A
            // managed object must be written through the Realm that owns it.
            if (realm == null) realm = _realm;
            using (var trans = realm.BeginWrite())
            {
                // Passing true makes Add update an existing record with the same primary key
                // instead of throwing.
                realm.Add(realmObject,true);
                // If Commit is not reached, disposing the transaction rolls back the add.
                trans.Commit();
            }
        }

        public virtual void Remove(RealmObject realmObject)
        {
            using (var trans = (realmObject.Realm ?? _realm).BeginWrite())
            {
                (realmObject.Realm ?? _realm).Remove(realmObject);
                trans.Commit();
            }
        }

        public virtual List<T> GetAll()
        {
            // ToList reads the results into a list, whereas FindBy returns a lazy query on _realm
            // that runs when it is enumerated.
            return _realm.All<T>().ToList();
        }

        public virtual void RemoveAll()
        {
            _realm.Write(() =>
            {
                _realm.RemoveAll<T>();
            });
        }

        public virtual IQueryable<T> FindBy(Expression<Func<T, bool>> predicate)
        {
            return _realm.All<T>().Where(predicate);
        }

        public virtual T FindByKey(string primaryKey)
        {
            // Returns null when no record has this primary key.
            return _realm.Find<T>(primaryKey);
        }
    }
}
