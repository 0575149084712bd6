namespace ElneVik.Entities
{
    /// <summary>
    /// A message from the contact form, as posted to the contact service.
    /// </summary>
    public class ContactUs
    {
        public enum ContactUsType
        {
            ErrorOrSuggestion,
            NewSourceInqury
        }

        public string Email { get; set; }

        public string Message { get; set; }

        public ContactUsType Type { get; set; }
    }
}
