using System;
using Newtonsoft.Json.Linq;

namespace RealmDAL.Helpers
{
    /// <summary>
    /// Rebuilds the stored form of a fault (BaseFaultJSON) for faults kept by older versions,
    /// which saved only the fault key, the engine and the numbers of its texts.
    /// </summary>
    public static class FaultMigrationHelper
    {
        // Fault types as the module reports them.
        private const int UniversalFaultType = 1;
        private const int LegacyFaultType = 2;

        /// <summary>
        /// The fault id is the part of the key before the '-', e.g. 2101 for "2101-3" or
        /// "2101-Legacy"; a key that does not start with a number gives 0.
        /// </summary>
        public static int GetFaultId(string faultKey)
        {
            int faultId;
            if (faultKey == null || !Int32.TryParse(faultKey.Split('-')[0], out faultId))
            {
                return 0;
            }
            return faultId;
        }

        public static string CreateUniversalBaseFault(object actionTextNumber, object failureTypeNumber, string faultKey, object longTextNumber,
            int engineId, object shortTextNumber, DateTimeOffset timeStamp)
        {
            var fault = CreateBaseFault(UniversalFaultType, faultKey, engineId, timeStamp);
            if (fault == null)
            {
                return "";
            }
            fault["ActionId"] = ToNumber(actionTextNumber);
            fault["LongId"] = ToNumber(longTextNumber);
            fault["ShortId"] = ToNumber(shortTextNumber);
            fault["FailureTypeId"] = ToNumber(failureTypeNumber);
            return fault.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static string CreateLegacyBaseFault(string faultKey, int engineId, DateTimeOffset timeStamp)
        {
            var fault = CreateBaseFault(LegacyFaultType, faultKey, engineId, timeStamp);
            return fault == null ? "" : fault.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Position is the engine's bit (engine 1 is 1, engine 4 is 8). An engine outside 1 to 4
        /// gives null, and the fault becomes "", which the caller does not store.
        /// </summary>
        private static JObject CreateBaseFault(int faultType, string faultKey, int engineId, DateTimeOffset timeStamp)
        {
            if (engineId < 1 || engineId > 4)
            {
                return null;
            }
            return new JObject
            {
                ["FaultType"] = faultType,
                ["FaultId"] = GetFaultId(faultKey),
                ["Position"] = 1 << (engineId - 1),
                ["IsActive"] = false,
                ["TimeStamp"] = timeStamp.UtcDateTime
            };
        }

        private static int ToNumber(object value)
        {
            int number;
            Int32.TryParse(value?.ToString(), out number);
            return number;
        }
    }
}
