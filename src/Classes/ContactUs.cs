/*
 * Posts a contact entity to the contact endpoint and returns HTTPPost's boolean result, rethrowing
 * any exception to the caller unchanged.
 */
using ElneVik.Entities;
using System.Threading.Tasks;


namespace ElneVik.Classes
{
    public class ContactUs
    {
        public static async Task<bool> SetContactUs(Entities.ContactUs contactUs)
        {
            try
            {
                return await Helpers.HTTPPost(Constants.ContactUsApiURL, contactUs);
            }
            catch
            {
                throw;
            }
        }
    }
}
