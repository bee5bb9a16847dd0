namespace VesselViewMobile.Shared.Email
{
    /// <summary>
    /// The platform e-mail service; nothing in the shared code calls it.
    /// </summary>
    public interface ISendEmailService
    {
    }
}
