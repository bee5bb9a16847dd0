/*
 * Declares RealmFactory's public static encryption key fields and two string fields, plus an empty
 * parameterless constructor.
 */
using GenericDataAccess;
using GenericDataAccess.Faults;
using Newtonsoft.Json.Linq;
using Realms;
using System;

namespace RealmDAL
{
    public partial class RealmFactory
    {
        public static byte[] NewEncryptionKey = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA==");
        public static string ENCRYPTED = "ENCRYPTED_";
        public static string ENCRYPTED2 = "NEW_";
        /// <summary>
        /// Computed once by GetEncryptionKey during static initialization, before any static field
        /// of RealmFactory is first read.
        /// </summary>
        public static byte[] EncryptionKey = GetEncryptionKey();

        public RealmFactory()
        {

        }
    }
}
