/*
 * Local notification contract: send and cancel notifications keyed by NotificationId, write tagged
 * log lines to a file, and ask for notification permission.
 */
using System.Threading.Tasks;
using VesselViewMobile.Core.AppCenter;

namespace VesselViewMobile.Core.DeviceInfo
{
   public interface INotify
   {
      #region Methods
      /// <summary>
      /// Sends a local notification.
      /// </summary>
      void SendNotification(string title, string message, NotificationId id);
      void CancelNotification(NotificationId id);
      void LogToFile(string logMessageTag, string logMessage);
      Task AskForNotificationPermissions();
      #endregion
   }

   public enum NotificationId
   {
      Test,
      Eng1Fault,
      Eng2Fault,
      Eng3Fault,
      Eng4Fault
   }
}
