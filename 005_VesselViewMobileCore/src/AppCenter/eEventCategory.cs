namespace VesselViewMobile.Core.AppCenter
{
   /// <summary>
   /// Sent as its name text, so renaming a member splits existing analytics data.
   /// </summary>
   public enum eEventCategory
   {
      Actions,
      Application,
      Account,
      Cloud,
      Security,
      VisualState,
      Navigation,
      BoatProfile,
      Speed,
      Engine,
      Moment,
      Performance,
      Page,
      Fuel,
      Sync,
      Faults,
      Weather,
      Menu,
      AIS,
      BLE,
      Checklist,
      Map,
      Push,
      Maintenance,
      Settings,
      PreferredDealer,
      UserProfile,
      Other,
      Social
   }
}
