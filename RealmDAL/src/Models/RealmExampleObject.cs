/*
 * A Realm-stored record keyed by a string Id. Each instance opens its own repository in its
 * constructor, and Save and Remove pass the instance to that repository.
 */
using System;
using System.Collections.Generic;
using GenericDataAccess;
using Realms;
using RealmDAL.Repository;

namespace RealmDAL.Models
{
    internal class RealmExampleObject : RealmObject, IRealmObject
    {
        [PrimaryKey, Preserve]
        public string Id { get; set; }

        private RealmRepository<RealmExampleObject> _repo;

        [Preserve]
        public RealmExampleObject()
        {
            _repo = new RealmRepository<RealmExampleObject>();
        }

        public void Save()
        {
            // A null or empty Id gets a new GUID string, so the primary key is set before the
            // repository adds or updates the record.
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
    }
}
