/*
 * Holds a shared status text for a completed module serial-number check.
 */
namespace VesselViewMobile.Core.Module
{
    public class ModuleConstants
    {
        public ModuleConstants()
        {
        }
        public static string MODULE_VERIFY_ID_COMPLETE = "Module Serial # Verified";
    }
}
