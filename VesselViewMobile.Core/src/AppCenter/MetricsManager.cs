/*
 * Sends App Center Analytics events with four standard properties appended: a schema version, the
 * event category, whether the BLE module is connected, and the device orientation. The last two
 * are fetched through Xamarin.Forms DependencyService lookups on every call, so both services need
 * to be registered before the first event is tracked.
 */
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;

using Xamarin.Essentials;
using Xamarin.Forms;

using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Shared.BLE;

namespace VesselViewMobile.Core.AppCenter
{
   public static class MetricsManager
   {
      #region Methods
      #region Public Methods
      public static void TrackEvent
      (
         eEventCategory category,
         string eventName,
         Dictionary<string, string> properties = null
      )
      {
         if (properties == null)
            properties = new Dictionary<string, string>();

         // The caller's dictionary is added to and then sent, so it must not already hold Version,
         // Category, IsConnected or Orientation, because Add throws on a duplicate key.
         properties.Add("Version", "2");
         properties.Add("Category", category.ToString());
         properties.Add("IsConnected", GetConnectionStatus());
         properties.Add("Orientation", GetOrientation().Trim());

         Analytics.TrackEvent(eventName, properties);
      }
      #endregion

      #region Private Methods
      private static string GetConnectionStatus()
      {
         return DependencyService.Get<IBLEDeviceService>().
                                  IsModuleConnected.ToString().
                                                    ToLowerInvariant();
      }

      /// <summary>
      /// Falls back to PortraitState when the provider reports null, so the Trim in TrackEvent
      /// never runs on null.
      /// </summary>
      private static string GetOrientation()
      {
         var orientationState =
            DependencyService.Get<IOrientationProvider>().OrientationState;

         return orientationState ?? "PortraitState";
      }
      #endregion
      #endregion
   }
}
