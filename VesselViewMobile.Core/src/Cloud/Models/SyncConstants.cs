using System;
using System.Linq;
using System.Threading.Tasks;

namespace VesselViewMobile.Core.Cloud.Models
{
    /// <summary>
        /// Defines readable names for all possible sync tasks
        /// These names are used with the MessagingCenter to communicate sync tasks between pages and the DataSync scheduler
        /// </summary>
        public static class SyncConstants
        {
            // Events that get sent over the MessagingCenter that tell us that a sync is starting, is completed or has an error
            public static String ALL_SYNC_START = "ALL_SYNC_START";
            /// <summary>
            /// These names are keys for Xamarin.Forms MessagingCenter. A sender and its subscriber
            /// must use the same string, or the message is silently never delivered.
            /// </summary>
            public static String ALL_SYNC_COMPLETE = "ALL_SYNC_COMPLETE";
            /// <summary>
            /// Sent when a sync task reports an error.
            /// </summary>
            public static String ALL_SYNC_ERROR = "ALL_SYNC_ERROR";  // Notification of errors on a sync task
            /// <summary>
            /// Carries a date that overrides the last sync date kept in the server record for all
            /// tasks.
            /// </summary>
            public static String ALL_LAST_SYNC_DATE = "ALL_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date

            // Sync Task Names
            public static String VESSEL_SYNC_COMPLETE = "VESSEL_SYNC_COMPLETE";

            // Block Fault sync task names
            public static String BLOCKED_FAULTS_SYNC_START = "BLOCKED_FAULTS_SYNC_START";
            /// <summary>
            /// Each task follows the same pattern: start, complete, error, and date overrides.
            /// </summary>
            public static String BLOCKED_FAULTS_SYNC_COMPLETE = "BLOCKED_FAULTS_SYNC_COMPLETE";
            public static String BLOCKED_FAULTS_SYNC_ERROR = "BLOCKED_FAULTS_SYNC_ERROR";
            public static String BLOCKED_FAULTS_LAST_SYNC_DATE = "BLOCKED_FAULTS_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            /// <summary>
            /// The last modified name overrides the server record's last modified date, separately
            /// from the last sync date.
            /// </summary>
            public static String BLOCKED_FAULTS_LAST_MODIFIED_DATE = "BLOCKED_FAULTS_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date

            // Boat Profile sync task names
            public static String BOAT_PROFILE_SYNC_START = "BOAT_PROFILE_SYNC_START";  // Send this event to making MainPage show sycning boat profile
            public static String BOAT_PROFILE_SYNC_COMPLETE = "BOAT_PROFILE_SYNC_COMPLETE";  // Notification of boat profile sync completion
            /// <summary>
            /// ManageEngines reloads engines from the database on this without showing progress,
            /// unlike the plain complete event.
            /// </summary>
            public static String BOAT_PROFILE_SYNC_COMPLETE_SILENT = "BOAT_PROFILE_SYNC_COMPLETE_SILENT";  // ManageEngines listens for this to load engines from database silently
            public static String BOAT_PROFILE_SYNC_ERROR = "BOAT_PROFILE_SYNC_ERROR";  // Notification of boat profile sync error
            public static String BOAT_PROFILE_LAST_SYNC_DATE = "BOAT_PROFILE_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            public static String BOAT_PROFILE_LAST_MODIFIED_DATE = "BOAT_PROFILE_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date

            // CheckList sync task names
            public static String CHECKLISTS_SYNC_START = "CHECKLISTS_SYNC_START";  // Send this event to making MainPage show sycning checklist  
            public static String CHECKLISTS_SYNC_COMPLETE = "CHECKLISTS_SYNC_COMPLETE";  // Notification of checklist sync completion
            public static String CHECKLISTS_SYNC_ERROR = "CHECKLISTS_SYNC_ERROR";  // Notification of checklist sync error
            public static String CHECKLISTS_LAST_SYNC_DATE = "CHECKLISTS_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            public static String CHECKLISTS_LAST_MODIFIED_DATE = "CHECKLISTS_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date

            // Sys Config sync task names
            public static String CONFIGURATION_SYNC_START = "CONFIGURATION_SYNC_START";  // Send this event to making MainPage show sycning Configuration
            public static String CONFIGURATION_SYNC_COMPLETE = "CONFIGURATION_SYNC_COMPLETE";  // Notification of configuration sync completion
            public static String CONFIGURATION_SYNC_ERROR = "CONFIGURATION_SYNC_ERROR";  // Notification of configuration sync error
            public static String CONFIGURATION_LAST_SYNC_DATE = "CONFIGURATION_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            public static String CONFIGURATION_LAST_MODIFIED_DATE = "CONFIGURATION_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date

            // Day CheckList sync task names
            public static String DAY_CHECKLISTS_SYNC_START = "DAY_CHECKLISTS_SYNC_START";  // Send this event to making MainPage show sycning checklist  
            public static String DAY_CHECKLISTS_SYNC_COMPLETE = "DAY_CHECKLISTS_SYNC_COMPLETE";  // Notification of checklist sync completion
            public static String DAY_CHECKLISTS_SYNC_ERROR = "DAY_CHECKLISTS_SYNC_ERROR";  // Notification of checklist sync error
            public static String DAY_CHECKLISTS_LAST_SYNC_DATE = "DAY_CHECKLISTS_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            public static String DAY_CHECKLISTS_LAST_MODIFIED_DATE = "DAY_CHECKLISTS_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date


            // Engines sync task names
            public static String ENGINES_SYNC_START = "ENGINES_SYNC_START";
            public static String ENGINES_SYNC_COMPLETE = "ENGINES_SYNC_COMPLETE";
            public static String ENGINES_SYNC_ERROR = "ENGINES_SYNC_ERROR";
            public static String ENGINES_LAST_SYNC_DATE = "ENGINES_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            public static String ENGINES_LAST_MODIFIED_DATE = "ENGINES_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date

            // Ignored Fault sync task names
            public static String IGNORED_FAULTS_SYNC_START = "IGNORED_FAULTS_SYNC_START";
            public static String IGNORED_FAULTS_SYNC_COMPLETE = "IGNORED_FAULTS_SYNC_COMPLETE";
            public static String IGNORED_FAULTS_SYNC_ERROR = "IGNORED_FAULTS_SYNC_ERROR";
            public static String IGNORED_FAULTS_LAST_SYNC_DATE = "IGNORED_FAULTS_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            public static String IGNORED_FAULTS_LAST_MODIFIED_DATE = "IGNORED_FAULTS_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date

            // Maintenance sync task names
            public static String MAINTENANCE_SYNC_START = "MAINTENANCE_SYNC_START";
            public static String MAINTENANCE_SYNC_COMPLETE = "MAINTENANCE_SYNC_COMPLETE";
            public static String MAINTENANCE_SYNC_ERROR = "MAINTENANCE_SYNC_ERROR";
            public static String MAINTENANCE_LAST_SYNC_DATE = "MAINTENANCE_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            public static String MAINTENANCE_LAST_MODIFIED_DATE = "MAINTENANCE_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date

            // Moments sync task names
            public static String MOMENTS_SYNC_START = "MOMENTS_SYNC_START";
            public static String MOMENTS_SYNC_COMPLETE = "MOMENTS_SYNC_COMPLETE";
            public static String MOMENTS_SYNC_ERROR = "MOMENTS_SYNC_ERROR";
            public static String MOMENTS_LAST_SYNC_DATE = "MOMENTS_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            public static String MOMENTS_LAST_MODIFIED_DATE = "MOMENTS_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date

            // Fault sync task names
            public static String FAULTS_SYNC_START = "FAULTS_SYNC_START";
            public static String FAULTS_SYNC_COMPLETE = "FAULTS_SYNC_COMPLETE";
            public static String FAULTS_SYNC_ERROR = "FAULTS_SYNC_ERROR";
            public static String FAULTS_LAST_SYNC_DATE = "FAULTS_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            public static String FAULTS_LAST_MODIFIED_DATE = "FAULTS_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date

            // Observed Fault sync task names
            public static String OBSERVED_FAULTS_SYNC_START = "OBSERVED_FAULTS_SYNC_START";
            public static String OBSERVED_FAULTS_SYNC_COMPLETE = "OBSERVED_FAULTS_SYNC_COMPLETE";
            public static String OBSERVED_FAULTS_SYNC_ERROR = "OBSERVED_FAULTS_SYNC_ERROR";
            public static String OBSERVED_FAULTS_LAST_SYNC_DATE = "OBSERVED_FAULTS_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            public static String OBSERVED_FAULTS_LAST_MODIFIED_DATE = "OBSERVED_FAULTS_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date

            // Performance Runs sync task names
            public static String PERFORMANCE_RUNS_SYNC_START = "PERFORMANCE_RUNS_SYNC_START";
            public static String PERFORMANCE_RUNS_SYNC_COMPLETE = "PERFORMANCE_RUNS_SYNC_COMPLETE";
            public static String PERFORMANCE_RUNS_SYNC_ERROR = "PERFORMANCE_RUNS_SYNC_ERROR";
            public static String PERFORMANCE_RUNS_LAST_SYNC_DATE = "PERFORMANCE_RUNS_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            public static String PERFORMANCE_RUNS_LAST_MODIFIED_DATE = "PERFORMANCE_RUNS_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date

            // Preferred Dealers sync task names
            public static String PREFERRED_DEALERS_SYNC_START = "PREFERRED_DEALERS_SYNC_START";
            public static String PREFERRED_DEALERS_SYNC_COMPLETE = "PREFERRED_DEALERS_SYNC_COMPLETE";
            public static String PREFERRED_DEALERS_SYNC_ERROR = "PREFERRED_DEALERS_SYNC_ERROR";
            public static String PREFERRED_DEALERS_LAST_SYNC_DATE = "PREFERRED_DEALERS_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            public static String PREFERRED_DEALERS_LAST_MODIFIED_DATE = "PREFERRED_DEALERS_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date

            // User Profile sync task names
            public static String USER_PROFILE_SYNC_START = "USER_PROFILE_SYNC_START";
            public static String USER_PROFILE_SYNC_COMPLETE = "USER_PROFILE_SYNC_COMPLETE";
            public static String USER_PROFILE_SYNC_ERROR = "USER_PROFILE_SYNC_ERROR";
            public static String USER_PROFILE_LAST_SYNC_DATE = "USER_PROFILE_LAST_SYNC_DATE";  // Override server fleguard record last sync date with this date
            public static String USER_PROFILE_LAST_MODIFIED_DATE = "USER_PROFILE_LAST_MODIFIED_DATE";  // Override server fleguard record last modified date with this date

            // MessageCenter special events
            public static String REFRESH_CALENDAR_ITEMS = "REFRESH_CALENDAR_ITEMS";  // Calendar page listens for this event to refresh page
            public static String REFRESH_MENU_ITEMS = "REFRESH_MENU_ITEMS";
            /// <summary>
            /// Sending this resets the DataSync timer.
            /// </summary>
            public static String RESET_SYNC_TIMER = "RESET_SYNC_TIMER";  // Reset the DataSync timer
            /// <summary>
            /// This reports a failure to register for push notifications, not a sync error.
            /// </summary>
            public static String REGISTER_FOR_PUSH_NOTIFICATIONS_ERROR = "REGISTER_FOR_PUSH_NOTIFICATIONS_ERROR";
            /// <summary>
            /// This reports a failure to record that a push notification was received.
            /// </summary>
            public static String PUSH_NOTIFICATION_RECEIPT_ERROR = "PUSH_NOTIFICATION_RECEIPT_ERROR";
        }
}
