/*
 * Lists the categories that MetricsManager.TrackEvent attaches to every analytics event as its
 * Category property.
 */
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
      Social,
      Data, Device, Display, ExternalLink, FuelCalculations, General, LinkUsage, MainNavigation, MapPage, Media, MenuNav,
      ModuleConnection, MomentTracking, POIPin, PageView, Report, UiInteractions, User, UserAction, UserEvent, UserNavigation, View, Workflow,
      /// <summary>
      /// Each name on these two lines takes the value of an earlier member, for example Action
      /// equals Actions, so either name can be passed. For such a value, ToString returns one of
      /// the names that share it, and .NET does not define which one.
      /// </summary>
      Action = Actions, Moments = Moment, NAVIGATION = Navigation, navigation = Navigation, PageViewed = PageView,
      UserActions = UserAction, User_Action = UserAction, userAction = UserAction, externalLink = ExternalLink
   }
}
