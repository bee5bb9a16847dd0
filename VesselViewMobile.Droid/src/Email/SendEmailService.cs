/*
 * Android implementation of ISendEmailService. It has no access modifier, so the class is internal
 * to this assembly.
 */
using VesselViewMobile.Shared.Email;

namespace VesselViewMobile.Droid.Email
{
    class SendEmailService : ISendEmailService
    {
        public void SendEmail(string[] To, string Subject, string Body)
        {
            
        }
    }
}
