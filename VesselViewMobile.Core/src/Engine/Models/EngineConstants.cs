/*
 * Defines string keys for engine service messages: setup complete, state changed, channel
 * configured or failed, maintenance due, fuel burned, active engine count and bad data reads. They
 * are public static fields, so each key is read from this class at run time.
 */
namespace VesselViewMobile.Core.Engine.Models
{
    public class EngineConstants
    {
        public static string ENGINE_SERVICE_SETUP_COMPLETE = "EngineServiceSetupComplete";
        public static string ENGINE_SERVICE_STATE_CHANGED = "EngineServiceStateChanged";
        public static string ENGINE_SERVICE_CHANNEL_CONFIGURED = "EngineServiceChannelConfigured";
        public static string ENGINE_SERVICE_CHANNEL_CONFIG_ERROR = "EngineServiceChannelConfError";
        public static string ENGINE_MAINTENANCE_DUE = "EngineMaintenanceDue";
        public static string TOTAL_FUEL_BURNED = "TotalFuelBurned";
        public static string ENGINE_SERVICE_ACTIVE_ENGINE_COUNT = "EngineServiceActiveEngineCount";
        public static string ENGINE_SERVICE_BAD_DATA_READ = "EngineServiceBadDataRead";
    }

}
