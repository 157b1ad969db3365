using UnityEngine;

namespace DravaRio {
    /// <summary>
    /// Maps the device language to an uppercase two-letter code for analytics and profile data.
    /// </summary>
    public class LanguageHelper {
        public LanguageHelper() {
        }

        /// <summary>
        /// Always returns a non-null two-letter code; English is the fallback for any language with
        /// no case below.
        /// </summary>
        public static string Get2LetterISOCodeFromSystemLanguage() {
            SystemLanguage currentSystemLanguage = Application.systemLanguage;

            // Default for Unknown and for any SystemLanguage value the switch does not list.
            string sLanguage = "EN";
            switch (currentSystemLanguage) {
            case SystemLanguage.Afrikaans:
                sLanguage = "AF";
                break;
            case SystemLanguage.Arabic:
                sLanguage = "AR";
                break;
            case SystemLanguage.Basque:
                sLanguage = "EU";
                break;
            // The code used here is "BY", so this list does not match ISO 639-1 for every
            // language.
            case SystemLanguage.Belarusian:
                sLanguage = "BY";
                break;
            case SystemLanguage.Bulgarian:
                sLanguage = "BG";
                break;
            case SystemLanguage.Catalan:
                sLanguage = "CA";
                break;
            case SystemLanguage.Chinese:
                sLanguage = "ZH";
                break;
            case SystemLanguage.Czech:
                sLanguage = "CS";
                break;
            case SystemLanguage.Danish:
                sLanguage = "DA";
                break;
            case SystemLanguage.Dutch:
                sLanguage = "NL";
                break;
            case SystemLanguage.English:
                sLanguage = "EN";
                break;
            case SystemLanguage.Estonian:
                sLanguage = "ET";
                break;
            case SystemLanguage.Faroese:
                sLanguage = "FO";
                break;
            case SystemLanguage.Finnish:
                sLanguage = "FI";
                break;
            case SystemLanguage.French:
                sLanguage = "FR";
                break;
            case SystemLanguage.German:
                sLanguage = "DE";
                break;
            case SystemLanguage.Greek:
                sLanguage = "EL";
                break;
            // Hebrew maps to "IW" and Indonesian below to "IN", not "HE" and "ID"; anything that
            // reads this value must expect these codes.
            case SystemLanguage.Hebrew:
                sLanguage = "IW";
                break;
            case SystemLanguage.Hungarian:
                sLanguage = "HU";
                break;
            case SystemLanguage.Icelandic:
                sLanguage = "IS";
                break;
            case SystemLanguage.Indonesian:
                sLanguage = "IN";
                break;
            case SystemLanguage.Italian:
                sLanguage = "IT";
                break;
            case SystemLanguage.Japanese:
                sLanguage = "JA";
                break;
            case SystemLanguage.Korean:
                sLanguage = "KO";
                break;
            case SystemLanguage.Latvian:
                sLanguage = "LV";
                break;
            case SystemLanguage.Lithuanian:
                sLanguage = "LT";
                break;
            case SystemLanguage.Norwegian:
                sLanguage = "NO";
                break;
            case SystemLanguage.Polish:
                sLanguage = "PL";
                break;
            case SystemLanguage.Portuguese:
                sLanguage = "PT";
                break;
            case SystemLanguage.Romanian:
                sLanguage = "RO";
                break;
            case SystemLanguage.Russian:
                sLanguage = "RU";
                break;
            // Serbo-Croatian maps to the single code "SH" rather than to separate Serbian or
            // Croatian codes.
            case SystemLanguage.SerboCroatian:
                sLanguage = "SH";
                break;
            case SystemLanguage.Slovak:
                sLanguage = "SK";
                break;
            case SystemLanguage.Slovenian:
                sLanguage = "SL";
                break;
            case SystemLanguage.Spanish:
                sLanguage = "ES";
                break;
            case SystemLanguage.Swedish:
                sLanguage = "SV";
                break;
            case SystemLanguage.Thai:
                sLanguage = "TH";
                break;
            case SystemLanguage.Turkish:
                sLanguage = "TR";
                break;
            case SystemLanguage.Ukrainian:
                sLanguage = "UK";
                break;
            // Unknown is listed explicitly but gives the same result as the default.
            case SystemLanguage.Unknown:
                // Kept as "EN" so a device whose language is not detected still reports a usable
                // code.
                sLanguage = "EN";
                break;
            case SystemLanguage.Vietnamese:
                sLanguage = "VI";
                break;
            }

            return sLanguage;
        }
    }
}
