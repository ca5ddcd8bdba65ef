// Stand-in for Java.Util.Locale (Mono.Android), over .NET's CultureInfo.
using System.Globalization;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly CultureInfo _culture;

        public Locale(string language)
        {
            // An unknown name can throw CultureNotFoundException, while Java's Locale accepts any
            // language string.
            _culture = new CultureInfo(language);
        }

        public string Language => _culture.TwoLetterISOLanguageName;

        public string ISO3Language => _culture.ThreeLetterISOLanguageName;

        public string Country => _culture.IsNeutralCulture ? "" : new RegionInfo(_culture.Name).TwoLetterISORegionName;

        public string DisplayLanguage => (_culture.IsNeutralCulture ? _culture : _culture.Parent).DisplayName;

        public string DisplayCountry => _culture.IsNeutralCulture ? "" : new RegionInfo(_culture.Name).DisplayName;

        public string DisplayName => _culture.DisplayName;
    }
}
