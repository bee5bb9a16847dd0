/*
 * Row model for one engine slot, filled in by MaintenanceEngineListViewModel: an id from 1 to 4, a
 * display name, a software id, the runtime, the computed maintenance intervals and the smallest
 * hours remaining. None of its properties raise change notifications.
 */
using System.Collections.Generic;
using VesselViewMobile.Core.Engine.Helpers;
using VesselViewMobile.Core.Maintenance;
using VesselViewMobile.Core.Profile;

namespace VesselViewMobile.UI.Features.Maintenance
{
    public class Engine
    {
        public int EngineId { get; set; }

        public string DisplayName { get; set; }

        public string SoftwareID { get; set; }

        public double TotalRuntime { get; set; }

        public double HoursRemaining { get; set; }

        public List<MaintenanceInterval> MaintenanceIntervals { get; set; }
    }
}
