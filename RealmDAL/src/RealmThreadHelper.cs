using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Realms;
using GenericDataAccess;
using RealmDAL.Models;
using RealmDAL.Repository;


namespace RealmDAL
{
    /// <summary>
    /// Thread helper functions - intended for use in Application classes.
    /// </summary>
    public static class RealmThreadHelper
    {

        /// <summary>
        /// Main thread identifier
        /// </summary>
        public static int MainThreadId { get; private set; }

        /// <summary>
        /// Initializes the Thread Statics.  Store the main thread identifier.
        /// </summary>
        /// <param name = "mainThreadId">Main thread identifier.</param>
        public static void Initialize(int mainThreadId)
        {
            // Nothing stops a second call, so a later call replaces the stored id and
            // IsOnMainThread then compares against the new value.
            MainThreadId = mainThreadId;
        }



        /// <summary>
        /// Gets a value indicating whether this instance is on main thread.
        /// </summary>
        /// <value><c>true</c> if this instance is on main thread; otherwise, <c>false</c>.</value>
        public static bool IsOnMainThread { get { return Environment.CurrentManagedThreadId == MainThreadId; } } 
    }
}
