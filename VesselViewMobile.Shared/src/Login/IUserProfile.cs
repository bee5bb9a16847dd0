namespace VesselViewMobile.Shared.Login
{
    /// <summary>
    /// The platform's social-login user profile; it has no members yet.
    /// </summary>
    public interface IUserProfile
    {
    }
}
