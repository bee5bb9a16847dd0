namespace VesselViewMobile.UI.Controls.Carousel
{
    /// <summary>
    /// The main carousel's pages, in the order the main navigation adds them; the value is the
    /// page's index.
    /// </summary>
    public enum MainViews
    {
        Engine,
        Map,
        History,
        Checklist
    }
}
