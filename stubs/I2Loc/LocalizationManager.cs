// Stand-in for I2 Localization (namespace I2.Loc): term translations read from the terms file Resources/I2Terms.json (English).
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static Dictionary<string, string> terms;

        /// <summary>The English text of the term, or the term itself when the terms file lacks it.</summary>
        public static string GetTermTranslation(string Term)
        {
            if (terms == null)
            {
                TextAsset asset = Resources.Load<TextAsset>("I2Terms");
                terms = asset != null ? JsonSerializer.Deserialize<Dictionary<string, string>>(asset.text) : new Dictionary<string, string>();
            }
            string text;
            return Term != null && terms.TryGetValue(Term, out text) ? text : Term;
        }
    }
}
