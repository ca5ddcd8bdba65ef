/*
 * Plain data holder for a language and country pair and their display texts, with a shared empty
 * instance.
 */
namespace Briteria.Common.Entities
{
    public class LanguageSettings
    {
        public static readonly LanguageSettings Emtpy = new LanguageSettings();

        public string Language { get; set; }
        public string DisplayLanguage { get; set; }
        public string Country { get; set; }
        public string DisplayCountry { get; set; }
        public string DisplayName { get; set; }  
    }
}
