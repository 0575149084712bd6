/*
 * Pairs a language code, stored as Id, with a display name; both stay publicly settable after
 * construction.
 */
namespace ElneVik.Classes
{
    public class Language
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public Language(string languageCode, string name)
        {
            this.Id = languageCode;
            this.Name = name;
        }
    }
}
