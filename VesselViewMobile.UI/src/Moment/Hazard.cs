using GenericDataAccess.Moments;

namespace VesselViewMobile.UI.Features.Moment
{
    /// <summary>
    /// The buoy chosen for a hazard moment: its icon type and the text shown with it.
    /// </summary>
    public class Hazard
    {
        public HazardType Type { get; }
        public string Text { get; }

        public Hazard(HazardType type, string text)
        {
            Type = type;
            Text = text;
        }
    }
}
